using Taldatec.CoAdapt.Data;
using UnityEngine;

namespace Taldatec.CoAdapt.UI
{
    /// <summary>
    /// Sets a fixed money amount for the tutorial scene.
    /// </summary>
    public class InitMoneyTutorial : MonoBehaviour
    {
        [SerializeField]
        private GeneralData _generalData;

        // Start is called before the first frame update
        void Start()
        {
            // Runs in Start, so it replaces any Money value set during Awake.
            _generalData.Money = 999999999;
        }
    }
}
