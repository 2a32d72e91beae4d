using UnityEngine;

public class UIBase : MonoBehaviour
{
    private static UIBase instance;

    public static UIBase Instance
    {
        get
        {
            if (!instance)
                instance = FindObjectOfType<UIBase>();
            return instance;
        }
    }

    // Shown while a store request is running.
    public Transform BaseWaitPanel;
}
