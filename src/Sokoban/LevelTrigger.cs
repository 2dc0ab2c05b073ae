namespace Sokoban {

    using UnityEngine;

    /// <summary>
    /// Sits on a level's trigger object: the title shown on entry, and the level's pipes and
    /// camera spot.
    /// </summary>
    public class LevelTrigger : MonoBehaviour {
        public string levelTitle;
        public Sprite levelImage;
        public GameObject pipesObject;
        public GameObject cameraPositionObject;
    }
}
