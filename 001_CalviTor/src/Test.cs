/*
 * Queries the info server once at start and logs the parsed hot patch URL.
 */
using UnityEngine;
using CalviTor.Patch.Core.Client.Advanced.IO.BestHttp;

public class Test : MonoBehaviour
{
    void Start()
    {
        InfoServer.Query((para)=> {
            InfoServer.OnResult(para);
            Debug.Log(InfoServerSettings.Instance.hot_patch_url);
        });
    }

    void Update()
    {
    }

}
