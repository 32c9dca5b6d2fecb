/*
 * Reports this install to a server once. One second after Start, a coroutine sends a GET request
 * carrying a per-platform key, the device identifier and a platform tag. A successful reply stores
 * the FlurryOK PlayerPrefs key, so later runs skip the request.
 */
using UnityEngine;
using System.Collections;

public class FlurryController : MonoBehaviour
{
    public string servAddr = "http://203.0.113.10/";

    public string androidApiKey = string.Empty;
    public string iPhoneApiKey = string.Empty;
    public string iPadApiKey = string.Empty;

    void Start()
    {
        Invoke("DoRegOnFlurry", 1f);
    }

    public void DoRegOnFlurry()
    {
        StartCoroutine(RegisterOnFlurry());
    }

    IEnumerator RegisterOnFlurry()
    {
        // Runs only when online and FlurryOK is not yet stored. A failed request leaves the key
        // unset, so the next launch tries again.
        if (Application.internetReachability != NetworkReachability.NotReachable && !PlayerPrefs.HasKey("FlurryOK"))
        {
            string apiKey = string.Empty;
            string prefix = string.Empty;
            if (Application.platform == RuntimePlatform.IPhonePlayer)
            {
                // A screen wider than 1000 pixels picks the iPad key. For example, width 1024 uses
                // the iPad key and width 640 uses the iPhone key.
                apiKey = (Screen.width > 1000) ? iPadApiKey : iPhoneApiKey;
                prefix = "IPHONE";
            }
            if (Application.platform == RuntimePlatform.Android)
            {
                apiKey = androidApiKey;
                prefix = "AND";
            }
            // On other platforms the key and prefix stay empty, and the request is still sent with
            // empty a and p values.
            string reqUrl = servAddr + "fl?a=" + apiKey + "&u=" + SystemInfo.deviceUniqueIdentifier + "&p=" + prefix;
            Debug.Log("reqUrl = " + reqUrl);
            WWW req = new WWW(reqUrl);
            yield return req;
            Debug.Log("after WWW");
            if (string.IsNullOrEmpty(req.error) && req.text != null)
            {
                Debug.Log("RESP: " + req.text);
                PlayerPrefs.SetInt("FlurryOK", 1);
            }
            else
            {
                Debug.Log("WWW ERROR: " + req.error);
            }
        }
        else
        {
            Debug.Log("Inet OFF or AlreadyInstalled");
        }
    }
}
