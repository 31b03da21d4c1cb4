/*
 * Fills one row of the host's player list with the player's connection colour, id, name,
 * translated lobby state, time and money.
 */
using System;
using static Taldatec.CoAdapt.Workshop.Host;
using Taldatec.Localization_v2;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Taldatec.CoAdapt.UI
{
	public class HostControlPanelPlayerListRow : MonoBehaviour
	{
		[SerializeField] private Color _connectedColor = Color.green;
		[SerializeField] private Color _disconnectedColor = Color.red;
		
		[Space]
		[SerializeField] private Image _connectedIcon;
		[SerializeField] private TextMeshProUGUI _idText;
		[SerializeField] private TextMeshProUGUI _nameText;
		[SerializeField] private TranslationTextElementScript _stateText;
		[SerializeField] private TextMeshProUGUI _timeText;
		[SerializeField] private TextMeshProUGUI _moneyText;


		private const string LOBBY_STATE_TRANSLATION_PREFIX = "UI.mainMenu.workshopPanel.hostControlPanel.";

		public void Setup(bool connected, int id, string name, Player.LobbyState state, string time, float money)
		{
			_connectedIcon.color = connected ? _connectedColor : _disconnectedColor;
			_idText.text = id.ToString();
			_nameText.text = name;
            _stateText.ConfigElementKey = GetStateTranslationKey(state);
			_timeText.text = time;
			// N0 rounds to a whole number with group separators from the current culture; 12345.6
			// becomes "12,346" under en-US.
			_moneyText.text = money.ToString("N0");
		}

		/// <summary>
		/// Builds the translation key by appending a state suffix to the shared prefix. JoinFailed
		/// and Joined return the literal "Invalid State" instead of a prefixed key. Any value not
		/// listed throws.
		/// </summary>
		public string GetStateTranslationKey(Player.LobbyState state)
		{
			return state switch
			{
				Player.LobbyState.JoinFailed => "Invalid State",
				Player.LobbyState.Joined => "Invalid State",
				Player.LobbyState.Loading => LOBBY_STATE_TRANSLATION_PREFIX + "StateLoading",
				Player.LobbyState.Waiting => LOBBY_STATE_TRANSLATION_PREFIX + "StateWaiting",
				Player.LobbyState.Playing => LOBBY_STATE_TRANSLATION_PREFIX + "StatePlaying",
				Player.LobbyState.Paused => LOBBY_STATE_TRANSLATION_PREFIX + "StatePaused",
				Player.LobbyState.Finished => LOBBY_STATE_TRANSLATION_PREFIX + "StateFinished",
				Player.LobbyState.Disconnected => LOBBY_STATE_TRANSLATION_PREFIX + "StateDisconnected",
				_ => throw new ArgumentOutOfRangeException(nameof(state), state, null)
			};
		}
	}

}
