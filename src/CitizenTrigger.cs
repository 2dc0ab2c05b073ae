using UnityEngine;
using UnityEngine.UI;
using Rewired;

public class CitizenTrigger : MonoBehaviour
{
    Player rewiredPlayer;

    public Sokoban.GameHud gameHud;
    public int disableNum = 999;
    public int enableNum;

    public Camera2DFollow camFollow;
    public Transform camLocation;
    public Sokoban.PlayerController player;

    public Text talkText;
    public Image talkHead;
    public AudioSource talkSound;
    public AudioSource submitSound;

    [System.Serializable]
    public struct Conversation
    {
        public string dialogue;
        public Sprite headSprite;
        public AudioClip vocalSound;
        public float voicePitch;
    }
    public Conversation[] dialogue;
    int currentIndex;
    bool triggered;

    BoxCollider coll;

    void Awake()
    {
        rewiredPlayer = ReInput.players.GetPlayer(0);
        if(gameHud == null)
        {
            gameHud = GameObject.Find("GameHud").GetComponent<Sokoban.GameHud>();
        }
        talkText.transform.parent.gameObject.SetActive(false);
    }

    void Start()
    {
        coll = GetComponent<BoxCollider>();
        gameHud.solvedPuzzle += ColliderActive;
        ColliderActive();
    }

    void ColliderActive()
    {
        int puzzlesCleared = gameHud.completedPuzzles.Count;
        coll.enabled = puzzlesCleared >= enableNum && puzzlesCleared < disableNum;
    }

    void OnDisable()
    {
        gameHud.solvedPuzzle -= ColliderActive;
    }

    void OnTriggerEnter(Collider other)
    {
        if(other.tag == "Player")
        {
            triggered = true;
            player.inConversation = true;
            camFollow.target = camLocation;
            talkText.transform.parent.gameObject.SetActive(true);
            currentIndex = 0;

            Dialogue();
        }
    }
    void Dialogue()
    {
        talkText.text = TextManager.GetText(dialogue[currentIndex].dialogue);
        talkHead.sprite = dialogue[currentIndex].headSprite;
        if(dialogue[currentIndex].vocalSound != null)
        {
            talkSound.pitch = dialogue[currentIndex].voicePitch;
            talkSound.clip = dialogue[currentIndex].vocalSound;
            talkSound.Play();
            #if !UNITY_STANDALONE
                if(PlayerPrefs.GetInt("vibration") == 1)
                {
                    foreach(Joystick joy in rewiredPlayer.controllers.Joysticks)
                    {
                        if(joy.supportsVibration && joy.vibrationMotorCount > 0)
                        {
                            joy.StopVibration();
                            for(int i = 0; i < joy.vibrationMotorCount; i++)
                            {
                                joy.SetVibration(i, .1f, .1f);
                            }
                        }
                    }
                }        
            #endif
        }
        else
        {
            talkSound.Stop();
        }
    }


    void Update()
    {
        if(triggered)
        {
            if(talkText.transform.parent.gameObject.activeSelf && rewiredPlayer.GetButtonDown("Submit"))
            {
                if(currentIndex < dialogue.Length - 1)
                {
                    currentIndex++;
                    Dialogue();
                }
                
                else
                {
                    currentIndex = 0;
                    camFollow.target = player.transform;
                    player.inConversation = false;
                    talkText.transform.parent.gameObject.SetActive(false);
                }
                submitSound.Play();

            }
            else if(!talkText.transform.parent.gameObject.activeSelf && rewiredPlayer.GetButtonDown("Submit"))
            {
                talkText.transform.parent.gameObject.SetActive(true);
                camFollow.target = camLocation;
                Dialogue();
                submitSound.Play();
            }
        }
    }

    void OnTriggerExit(Collider other)
    {
        if(other.tag == "Player")
        {
            triggered = false;
            camFollow.target = player.transform;
            player.inConversation = false;
            talkText.transform.parent.gameObject.SetActive(false);
        }
    }
}
