/*
 * One row of a player list, showing a name, a ready or not-ready icon and a kick button. Each
 * Setup call adds another kick listener without removing earlier ones, and UpdateReadyness only
 * swaps the icon.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Taldatec.CoAdapt.UI.MainMenu
{
    public class PlayerListRow : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI _nameText;
        [SerializeField] private Image _readyImage;
        [SerializeField] private Sprite _readySprite;
        [SerializeField] private Sprite _notReadySprite;
        [SerializeField] private Button _kickButton;

        private string _playerName;
        public string PlayerName => _playerName;

        public void Setup(string playerName, bool ready, UnityAction kickAction)
        {
            _playerName = playerName;
            _nameText.text = playerName;
            _readyImage.sprite = ready ? _readySprite : _notReadySprite;
            _kickButton.onClick.AddListener(kickAction);
        }

        public void UpdateReadyness(bool ready)
        {
            _readyImage.sprite = ready ? _readySprite : _notReadySprite;
        }
    }
}
