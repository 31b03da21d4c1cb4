/*
 * Stacks log popups in a vertical list, spawning at most one queued popup every 0.5 s and removing
 * at most one expired popup per check. MakeLogPopup only enqueues data. TryToSpawnPopup places the
 * new popup below the last visible one. RemoveLogPopup closes a popup, shifts the popups after it
 * upward and returns it to a reuse pool. After each spawn or removal, a counter shows how many
 * popups have moved past the parent's visible height. The collections are created in Start, so
 * MakeLogPopup must not be called earlier.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace Taldatec.CoAdapt.UI
{
	public class LogPopupsDisplayer : MonoBehaviour
	{
		public struct PopupData
		{
			public string Title;
			public string Description;
			public float Lifetime;

			public PopupData(string title, string description, float lifetime)
			{
				Title = title;
				Description = description;
				Lifetime = lifetime;
			}
		}

		[SerializeField] private bool _debug = true;
		[SerializeField] private LogPopup _prefab;
		[SerializeField] private RectTransform _popupsParent;
		[SerializeField] private GameObject _hiddenPopupsCounterGO;
		[SerializeField] private TextMeshProUGUI _hiddenPopupsCounter;
		[SerializeField] private Vector2 _firstPopupPosition;

		/// <summary>
		/// Visible popups in display order; index 0 sits at _firstPopupPosition and each later one
		/// sits below its predecessor.
		/// </summary>
		private List<LogPopup> _popupQueue;
		private Queue<PopupData> _waitingQueue;
		/// <summary>
		/// Removed popups kept for reuse; they stay in the hierarchy and are reset by
		/// LogPopup.Setup.
		/// </summary>
		private Queue<LogPopup> _cachedPopups;
		
		private void Start()
		{
			_popupQueue = new List<LogPopup>();
			_waitingQueue = new Queue<PopupData>();
			_cachedPopups = new Queue<LogPopup>();

			if (_debug)
			{
				DebugSpawn();
			}

			InvokeRepeating(nameof(TryToSpawnPopup), .3f, .5f);
			InvokeRepeating(nameof(CheckLifetimes), .5f, .5f);
		}

		public void MakeLogPopup(PopupData popupData)
		{
			_waitingQueue.Enqueue(popupData);
		}

		/// <summary>
		/// Returns right after the first removal, so at most one expired popup goes per 0.5 s tick.
		/// Returning also avoids changing the list while the foreach is still enumerating it.
		/// </summary>
		private void CheckLifetimes()
		{
			foreach (var popup in _popupQueue)
			{
				if (popup.DeathTimestamp < Time.time)
				{
					RemoveLogPopup(popup);
					return;
				}
			}
		}

		private void TryToSpawnPopup()
		{
			if (_waitingQueue.Count == 0)
			{
				return;
			}

			SpawnLogPopup(_waitingQueue.Dequeue());
		}

		private void SpawnLogPopup(PopupData popupData)
		{
			var newPopup = CachedOrNewLogPopup();
			newPopup.Setup(popupData.Description, popupData.Lifetime, GetNextLastPopupPosition());
			// The close listener captures this popup and is cleared in RemoveLogPopup, so a pooled
			// popup does not keep the listener from its earlier use.
			newPopup.CloseButton.onClick.AddListener(() => { RemoveLogPopup(newPopup); });
			_popupQueue.Add(newPopup);
			CheckForHiddenPopups();
		}

		private LogPopup CachedOrNewLogPopup()
		{
			if (_cachedPopups.Count > 0)
			{
				return _cachedPopups.Dequeue();
			}

			return Instantiate(_prefab, _popupsParent);
		}

		/// <summary>
		/// The popup must be in the list: an index of -1 makes RemoveAt throw. Removing before
		/// FillEmptySpaces puts the former successors at popupIndex onward. With four popups and
		/// index 1 removed, the old entries 2 and 3 move to indices 1 and 2 and slide up under
		/// index 0.
		/// </summary>
		private void RemoveLogPopup(LogPopup popup)
		{
			var popupIndex = _popupQueue.LastIndexOf(popup);
			_popupQueue.RemoveAt(popupIndex);
			popup.FadeOut();
			FillEmptySpaces(popupIndex);
			
			_cachedPopups.Enqueue(popup);
			popup.CloseButton.onClick.RemoveAllListeners();
			CheckForHiddenPopups();
		}

		private void FillEmptySpaces(int index)
		{
			for (int i = index; i < _popupQueue.Count; i++)
			{
				if (i == 0)
				{
					_popupQueue[i].GoToRelativePosition(_firstPopupPosition);
				}
				else
				{
					_popupQueue[i].GoToRelativePosition(_popupQueue[i-1].GetNextPopupPosition());
				}
			}
		}

		private Vector2 GetNextLastPopupPosition()
		{
			if (_popupQueue.Count == 0)
			{
				return _firstPopupPosition;
			}
			return _popupQueue[_popupQueue.Count - 1].GetNextPopupPosition();
		}

		/// <summary>
		/// Finds the first popup whose current y lies beyond 95% of the parent height and counts it
		/// and all later popups. With a parent height of 600 and popups at y -20, -200, -400, -600
		/// and -800, the first match is index 3, so the counter shows 2.
		/// </summary>
		private void CheckForHiddenPopups()
		{
			for (int i = 0; i < _popupQueue.Count; i++)
			{
				if (Mathf.Abs(_popupQueue[i].GetAnchorPos().y) > _popupsParent.rect.height * .95f)
				{
					_hiddenPopupsCounterGO.SetActive(true);
					_hiddenPopupsCounter.text = (_popupQueue.Count - i).ToString();
					return;
				}
			}

			_hiddenPopupsCounterGO.SetActive(false);
		}
		
		/// <summary>
		/// Queues ten popups with random multi-line text and lifetimes of 1 to 3 seconds, then
		/// schedules itself again 8 seconds later.
		/// </summary>
		private void DebugSpawn()
		{
			for (int i = 0; i < 10; i++)
			{
				var description = "";
				for (int j = 0; j < Random.Range(2, 12); j++)
				{
					description += j + " line\n";
				}
				
				MakeLogPopup(new PopupData("x", description, Random.Range(1f, 3f)));
			}

			Invoke(nameof(DebugSpawn), 8);
		}
	}
}
