/*
 * Each frame, keeps the observer object active only while the publisher object is inactive.
 */
using UnityEngine;

namespace Taldatec.CoAdapt.UI
{
	public class HideWhenOtherShown : MonoBehaviour
	{
		[SerializeField] private GameObject _publisher;
		[SerializeField] private GameObject _observer;

		private void Update()
		{
			_observer.SetActive(!_publisher.activeSelf);
		}
	}
}
