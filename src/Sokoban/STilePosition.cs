namespace Sokoban {

    using System.Collections.Generic;
    using UnityEngine;

    /// <summary>
    /// On each tile of an S piece: where the tile started, and its local position per undo step.
    /// </summary>
    public class STilePosition : MonoBehaviour {
        [HideInInspector] public Vector3 initialPosition;
        [HideInInspector] public List<Vector3> undoPositions = new List<Vector3>();

        private void Awake() {
            initialPosition = transform.localPosition;
        }
    }
}
