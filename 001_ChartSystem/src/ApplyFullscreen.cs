using System.Runtime.InteropServices;
using UnityEngine;

public class ApplyFullscreen : MonoBehaviour
{
    public const int WM_SIZE = 0x0005;
    public const int SIZE_MAXIMIZED = 2; // the window has been maximized

    public static ApplyFullscreen _instance;

    [DllImport("user32.dll")]
    public static extern int SendMessage(int hWnd, uint Msg, long wParam, long lParam);
    [DllImport("user32.dll")]
    private static extern int GetForegroundWindow();
    [DllImport("user32.dll")]
    private static extern int MoveWindow(int hwnd, int x, int y, int nWidth, int nHeight, int bRepaint);
    [DllImport("user32.dll", EntryPoint = "SetWindowLongA")]
    private static extern int SetWindowLong(int hwnd, int nIndex, int dwNewLong);
    [DllImport("user32.dll")]
    static extern bool ShowWindowAsync(int hWnd, int nCmdShow);

    /// <summary>
    /// The first instance survives scene loads. Later ones remove only this component.
    /// </summary>
    void Awake()
    {
        //check if singleton already exist
        if (_instance == null)
        {
            //declar singleton
            _instance = this;

            //and don't destroy it when reload scene
            DontDestroyOnLoad(this);
        }
        else 
        {
            //destroy the duplicata singleton
            Destroy(this);
        }
    }

    void Start()
    {
        // Assumes the foreground window at Start is this application's window.
        int hwnd = GetForegroundWindow();

        // setting resolution will initialize a window with proper size
        var width = Screen.width;
        var height = Screen.height;
        // Switches to windowed mode at the current screen size before the window is moved to the
        // top-left corner.
        Screen.SetResolution(width, height, false);

        MoveWindow(hwnd, 0, 0, width, height, 1);

        // 3 is SW_MAXIMIZE. The async call does not wait for the window to respond.
        ShowWindowAsync(hwnd, 3); // maximize after going fullscreen prevents having a white screen
    }
}
