/*
 * Subscribes to money updates from the general data object when play starts. When a negative value
 * arrives, it shows a localized "Debts" log popup for 10 seconds and then ignores further negative
 * values for 40 seconds.
 */
using Taldatec.CoAdapt.Data;
using Taldatec.Localization_v2;
using UnityEngine;

namespace Taldatec.CoAdapt.UI { 

    public class MoneyPopups : MonoBehaviour
    {
        [SerializeField]
        private GeneralData _generalData;
        [SerializeField]
        private LogPopupsDisplayer _logPopupsDisplayer;

        private readonly float _cooldown = 40f;

        /// <summary>
        /// Game time after which the next popup may appear. It starts at 0, so the first negative
        /// value shows at once.
        /// </summary>
        private float _canShowLog = 0;

        private void Start()
        {
            _generalData.OnMoneyUpdated += SendDebtLog;
        }

        private void SendDebtLog(int value, string reasonKey)
        {
            if(value < 0 && _canShowLog < Time.time)
            {
                _logPopupsDisplayer.MakeLogPopup(new LogPopupsDisplayer.PopupData(
                    "Debts",
                    LocalizationManagerScript.GetFieldValue<string>($"UI.popups.Debt.{LocalizationManagerScript.Instance.CurrentLocalization}"),
                    10f));
                // For example, a popup at t=100 blocks any other until Time.time passes 140.
                _canShowLog = Time.time + _cooldown;
            }
        }
    }
}
