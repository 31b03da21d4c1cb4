/*
 * One clickable entry in the prepared-map list. Its name comes from a translation key built from
 * the map's index (ID 2 gives "game.preparedMaps[2].Name") rather than from the map's Name, and
 * the click runs the given choose action.
 */
using Taldatec.Localization_v2;
using UnityEngine;
using UnityEngine.UI;

namespace Taldatec.CoAdapt.UI.MainMenu
{
    public class PreparedMapRow : MonoBehaviour
    {
        [SerializeField] private Button _rowButton;
        [SerializeField] private TranslationTextElementScript _nameText;
        [SerializeField] private RawImage _previewImage;

        public void Setup(PreparedMapChoice.PreparedMap preparedMap, UnityEngine.Events.UnityAction chooseAction)
        {
            _nameText.ConfigElementKey = $"game.preparedMaps[{preparedMap.LocalizationID}].Name";
            _previewImage.texture = preparedMap.PreviewTex;
            _rowButton.onClick.AddListener(chooseAction);
        }
    }
}
