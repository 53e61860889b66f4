using UnityEngine;
using UnityEngine.UI;

public class QuitGame : MonoBehaviour
{
    [Header("Options")]
    [Tooltip("Also allow pressing ESC to quit.")]
    public bool alsoQuitOnEscape = false;

    [Tooltip("Log a message when quitting (useful for debugging in Editor and builds).")]
    public bool logOnQuit = false;

    private Button _button;

    private void Awake()
    {
        _button = GetComponent<Button>();
    }

    private void OnEnable()
    {
        if (_button != null)
        {
            _button.onClick.AddListener(Quit);
            if (logOnQuit) Debug.Log($"QuitGame: Auto-wired to Button.onClick on '{gameObject.name}'.");
        }
    }

    private void OnDisable()
    {
        if (_button != null)
        {
            _button.onClick.RemoveListener(Quit);
        }
    }

    private void Update()
    {
        if (alsoQuitOnEscape && Input.GetKeyDown(KeyCode.Escape))
        {
            Quit();
        }
    }

    public void Quit()
    {
        if (logOnQuit) Debug.Log("Quit requested.");

#if UNITY_EDITOR
        // Stoppt den Play Mode im Editor (Build ignoriert das).
        UnityEditor.EditorApplication.isPlaying = false;
#else
        Application.Quit();
#endif
    }
}
