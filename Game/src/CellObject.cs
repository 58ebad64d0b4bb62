using UnityEngine;

namespace CellObject
{
    /// <summary>
    /// An object that stands on a field cell.
    /// </summary>
    public class CellObject : MonoBehaviour
    {
        public enum CellMode
        {
        }
    }
}
