/*
 * Holds a decoded server reply. The constructor reads the status, action, data, error, errorLong
 * and token entries out of the dictionary once, and the getters expose them along with the raw
 * dictionary, a caller-supplied context object and an optional callback. Success is judged from
 * the status string alone.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class APIResponse
{
    /// <summary>
    /// Absent keys leave their fields null; for the string fields, a present value that is not a
    /// string also becomes null through the as cast, while data keeps whatever object it holds.
    /// </summary>
    public APIResponse(IDictionary dict, object context, APIManager._ResponseCallback callback = null)
    {
        _dict = dict;
        _context = context;
        _callback = callback;

        if(_dict.Contains("status"))
        {
            _status = _dict["status"] as string;
        }

        if(_dict.Contains("action"))
        {
            _action = _dict["action"] as string;
        }

        if(_dict.Contains("data"))
        {
            _data = _dict["data"];
        }

        if(_dict.Contains("error"))
        {
            _error = _dict["error"] as string;
        }

        if(_dict.Contains("errorLong"))
        {
            _error_description = _dict["errorLong"] as string;
        }

        if(_dict.Contains("token"))
        {
            _token= _dict["token"] as string;
        }
    }

    public APIManager._ResponseCallback Callback
    {
        get { return _callback; }
    }

    public IDictionary Dict
    {
        get { return _dict; }
    }

    public string Action
    {
        get { return _action; }
    }

    public object Data
    {
        get { return _data; }
    }

    public string Error
    {
        get { return _error; }
    }

    public string ErrorDescription
    {
        get { return _error_description; }
    }

    public string Status
    {
        get { return _status; }
    }

    public string Token
    {
        get { return _token; }
    }

    public object Context
    {
        get { return _context; }
    }

    public bool IsResponseSuccess()
    {
        // Only the exact, case-sensitive "ok" counts as success; a missing status (null) or any
        // other text returns false.
        if(_status == "ok") return true;
        return false;
    }

    private IDictionary _dict;
    private string _status = null;
    private string _action = null;
    private string _error = null; 
    private string _error_description = null;
    private object _data = null;
    private string _token = null;
    private object _context = null;

    private APIManager._ResponseCallback _callback = null;
}
