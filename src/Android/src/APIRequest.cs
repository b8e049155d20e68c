/*
 * Wraps an action name and its data dictionary into a request; Json serializes them as the
 * "action" and "data" entries of one JSON object.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class APIRequest {
    private IDictionary _data;
    private string _action;

    public APIRequest(string action, IDictionary data){
        _action = action;
        _data = data;
    }

    public string Json
    {
        get
        {
            return MiniJSONSS.Json.Serialize(new Dictionary<string, object>{{"action", _action}, {"data", _data}});
        }
    }
}
