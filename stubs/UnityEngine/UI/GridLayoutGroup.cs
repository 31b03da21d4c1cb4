// Stand-in for UnityEngine.UI.GridLayoutGroup (Unity is not available here): keeps the size of its cells; nothing is laid out.
namespace UnityEngine.UI
{
    public class GridLayoutGroup : MonoBehaviour
    {
        [SerializeField] private Vector2 m_CellSize = new Vector2(100f, 100f);

        public Vector2 cellSize
        {
            get => m_CellSize;
            set => m_CellSize = value;
        }
    }
}
