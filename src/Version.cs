/*
 * Shows the application version, prefixed with "v", in the assigned text field.
 */
using TMPro;
using UnityEngine;

public class Version : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI versionText;

    void Start()
    {
        if (versionText != null)
            versionText.text = "v" + Application.version;
    }
}
