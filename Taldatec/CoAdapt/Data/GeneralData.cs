/*
 * Keeps the session's money balance, the map's bounding box and the game identifier on a scene
 * object. Every balance change goes through the Money setter or AddMoney, which notify
 * OnMoneyUpdated subscribers with the new balance and a reason key.
 */
using UnityEngine;

namespace Taldatec.CoAdapt.Data
{
    public class GeneralData : MonoBehaviour
    {
        private int _currentMoney;
        private BoundingBox _coordinates = new();

        [SerializeField] private long _gameID = 0;

        public delegate void MoneyUpdated(int value, string reasonKey);

        public event MoneyUpdated OnMoneyUpdated;

        public BoundingBox Coordinates { get => _coordinates; set => _coordinates = value; }
        public long GameID { get => _gameID; set => _gameID = value; }

        public int Money
        {
            get => _currentMoney;

            set
            {
                _currentMoney = value;
                OnMoneyUpdated?.Invoke(_currentMoney, "");
            }
        }

        public void GenerateGameID()
        {
            // The format ends in two literal zeros, so the random value from 0 to 98 fills the
            // last two digits; the 18-digit result still fits in a long.
            _gameID = long.Parse(System.DateTime.Now.ToString("yyyyMMddHHmmssff00")) + UnityEngine.Random.Range(0, 99);
        }

        public bool HasEnoughMoneyForOperation(int value)
        {
            // The comparison is strict: with 100 money, an operation costing 100 returns false.
            return (_currentMoney - value) > 0;
        }

        public void AddMoney(int value, string reasonKey)
        {
            _currentMoney += value;
            OnMoneyUpdated?.Invoke(_currentMoney, reasonKey);
        }

        public struct BoundingBox
        {
            public float Left;
            public float Bottom;
            public float Right;
            public float Top;
        }
    }
}
