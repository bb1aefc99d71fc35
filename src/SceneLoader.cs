/*
 * Makes sure a GameManager and an AudioManager exist, creating each from its prefab if none is
 * found, then hands the GameManager the CanvasScaler of the object tagged MainUI and destroys
 * itself. The server and tutorial settings are applied only to a newly created GameManager. An
 * object tagged MainUI must exist.
 */
using UnityEngine;
using UnityEngine.UI;

public class SceneLoader : MonoBehaviour
{

    public GameObject gameManagerPrefab;
    public GameObject audioManagerPrefab;
    public ServerType serverToConnect;
    public bool useDevelopmentServer;
    public bool loadTutorial = true;

    void Awake()
    {
        var gameManager = (GameManager)FindObjectOfType(typeof(GameManager));
        if (gameManager == null)
        {
            GameObject obj = (GameObject)Instantiate(gameManagerPrefab);
            gameManager = obj.GetComponent<GameManager>();
            gameManager.currentServer = serverToConnect;
            gameManager.useDevelopmentServer = useDevelopmentServer;
            gameManager.loadTutorial = loadTutorial;
        }

        var audioManager = FindObjectOfType<AudioManager>();
        if (audioManager == null)
        {
            GameObject obj = (GameObject)Instantiate(audioManagerPrefab);
        }

        gameManager.canvasScaler = GameObject.FindGameObjectWithTag("MainUI").GetComponent<CanvasScaler>();

        Destroy(gameObject);
    }

}
