/*
 * Runs a request dictionary as Base64 JSON with an MD5 serial against one of two servers in a
 * coroutine, then passes the reply, wrapped in an APIResponse, to a callback. SendRequest and
 * SendDuxRequest send a GET to Server or DuxServer, and PostRequest posts a form to Server. The
 * last ETag received is kept on the instance and sent with later requests.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class APIManager : MonoBehaviour
{
    public delegate void _ResponseCallback(APIResponse r);

    public string Offset = "YOUR_API_SALT";
    public string Server = "http://web.gameserver.example";
    public string DuxServer = "http://gameserver.example:10000";

    /// <summary>
    /// Null until a reply carries an ETag header; shared by every request this instance sends.
    /// </summary>
    private string _ETag = null;

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}

    public void SendRequest(string url, IDictionary request, _ResponseCallback callback, object context = null)
    {
        StartCoroutine(_SendRequest(Server, url, request, context, callback));
    }

    public void PostRequest(string url, IDictionary post, _ResponseCallback callback, object context = null)
    {
        StartCoroutine(_SendRequest(Server, url, post, context, callback, true));   
    }

    IEnumerator _SendRequest(string server, string url, IDictionary request, object context, _ResponseCallback callback, bool post = false)
    {
        url = server + System.Uri.EscapeUriString(url);

        Dictionary<string, string> headers = new Dictionary<string, string>();            
        headers.Add("Content-Type", "application/x-www-form-urlencoded");
        if(_ETag != null)
        {
            headers.Add("ETag", _ETag);
        }
        byte[] postbytes = null;

        if(request != null)
        {
            // The serial is Base64 of MD5 over Offset, "SS", the JSON text and Offset again, so
            // the same JSON and Offset always give the same serial.
            string serial = SSTools.GetBase64(SSTools.GetMD5(Offset + "SS" + MiniJSONSS.Json.Serialize(request) + Offset));

            // POST puts the Base64 JSON in a form body as data=..., leaving only serial in the
            // query; GET puts both in the query.
            if(post)
            {
                postbytes = System.Text.Encoding.UTF8.GetBytes(MiniJSONSS.Json.Serialize(request));
                postbytes = System.Text.Encoding.UTF8.GetBytes("data=" + SSTools.GetBase64(postbytes));
                url = url + "?serial=" + serial;                
            }else
            {
                byte[] bytes = System.Text.Encoding.UTF8.GetBytes(MiniJSONSS.Json.Serialize(request));
                url = url + "?data=" + SSTools.GetBase64(bytes) + "&serial=" + serial;
            }
	    }

        if(PTSGlobals.Beta)
        {
            Debug.Log("APIManager: " + url + ", send size=" + url.Length);
        }

        // postbytes stays null for GET and for a null request, so no body is sent then.
        WWW w = new WWW(url, postbytes, headers);

        yield return w;
        // On a transport error the callback still runs once, with status "HTTP Error", and the
        // stored ETag is left unchanged.
        if(!string.IsNullOrEmpty(w.error))
        {
            Dictionary<string, string> e = new Dictionary<string, string>();
            e.Add("status", "HTTP Error");
            e.Add("error", w.error);
            e.Add("errorLong", "ERROR: URL=" + url);
            callback(new APIResponse(e, context, callback));
            yield break;
        }

        string result = w.text;
        
        if(w.responseHeaders.ContainsKey("ETag"))
        {
            _ETag = w.responseHeaders["ETag"];
        }
        
        // A reply that parses to something other than a JSON object, such as an array, also gives
        // null here and takes the error dict below.
        IDictionary dict = result != null && result.Length > 0 ? MiniJSONSS.Json.Deserialize(result) as IDictionary : null;
        if(dict == null)
        {
            // an empty or unreadable reply is an error too: the caller must not wait for ever
            dict = new Dictionary<string, string>() { { "status", "HTTP Error" }, { "error", "Bad reply" }, { "errorLong", "ERROR: URL=" + url } };
        }
        callback(new APIResponse(dict, context, callback));
    }

    public void SendDuxRequest(string url, IDictionary request, _ResponseCallback callback, object context = null)
    {
        StartCoroutine(_SendRequest(DuxServer, url, request, context, callback));
    }

}
