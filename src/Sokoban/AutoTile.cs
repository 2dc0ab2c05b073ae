/*
 * Empty component that runs in edit mode; it holds no fields or logic.
 */
using UnityEngine;

namespace Sokoban
{
    [ExecuteInEditMode]
    public class AutoTile : MonoBehaviour
    {
    }
}
