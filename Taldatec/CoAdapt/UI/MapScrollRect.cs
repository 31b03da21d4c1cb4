/*
 * ScrollRect whose wheel input zooms the map through MapBoundariesChoice instead of scrolling the
 * content, at most once per 0.5 s.
 */
using Taldatec.CoAdapt.UI.MainMenu;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Taldatec.CoAdapt.UI
{
	public class MapScrollRect : ScrollRect
	{
		private readonly float _scrollCooldown = 0.5f;

		private MapBoundariesChoice _mapBoundariesChoice;
		private float _lastScroll;
		
		protected override void Start()
		{
			base.Start();
			
			// Takes the first MapBoundariesChoice found in the scene; OnScroll relies on one being
			// present.
			_mapBoundariesChoice = FindObjectOfType<MapBoundariesChoice>();
		}

		/// <summary>
		/// base.OnScroll is not called, so the content does not scroll. A zero y delta zooms
		/// nothing but still restarts the cooldown.
		/// </summary>
		public override void OnScroll(PointerEventData data)
		{
			scrollSensitivity = 0;
			if (Time.time > _lastScroll + _scrollCooldown)
			{
				if (data.scrollDelta.y > 0)
					_mapBoundariesChoice.ZoomIn();

				if (data.scrollDelta.y < 0)
					_mapBoundariesChoice.ZoomOut();

				_lastScroll = Time.time;
			}
		}
	}
}
