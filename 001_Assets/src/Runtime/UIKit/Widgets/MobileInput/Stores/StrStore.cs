/*
 * A string-keyed object store whose revision counter rises on each write and on a clear that
 * removes entries. Instances are saved to and loaded from JSON files under the application's
 * persistent data path with Newtonsoft.Json; _rev is included through JsonProperty and the public
 * _state dictionary through its visibility.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using UnityEngine;

namespace DrabeTo {
[Serializable]
public class StrStore : Repo.IStore
{
    [SerializeField, JsonProperty]
    protected int   _rev;
    [SerializeField]
    public Dictionary<string, object> _state = new Dictionary<string, object>();

    public virtual void PutObj(string key, object value)
    {
        // A null key is ignored and leaves the revision unchanged; a null value removes the key,
        // and the revision rises even when nothing was stored.
        if(key == null)
            return;
        
        if(value != null)
            _state[key] = value;
        else
            _state.Remove(key);

        ++_rev;
    }

    public void PutStr(string key, string value)
    {
        PutObj(key, value);
    }

    public void SetDefault(string key, string value)
    {
        // Writes only when the key is missing or holds an empty string.
        if(String.IsNullOrEmpty(GetStr(key)))
            PutStr(key, value);
    }

    public string GetStr(string key)
    {
        if(key == null)
            return null;
        object val;
        if(!_state.TryGetValue(key, out val))   
            return null;

        // Stored objects are converted on read, so a stored 5 returns "5".
        return Convert.ToString(val);
    }

    public void Clear()
    {
        if(_state.Count > 0) {
            _state.Clear();
            _rev++;
        }
    }

    public int Rev 
            { get { return _rev; } }

    public static StrStore LoadFromFile(string relFilePathname, bool autoCreate = false)
    {
        var path = Application.persistentDataPath + "/" + relFilePathname;
        StrStore inst = null;

        // Returns null when the file is missing and autoCreate is false.
        if(File.Exists(path)) {
            using(var sr = new StreamReader(new FileStream(path, FileMode.Open))) {
                inst = JsonConvert.DeserializeObject<StrStore>(sr.ReadToEnd());
            }
        } else if(autoCreate) {
            inst = new StrStore();
        }
        return inst;
    }

    public void WriteToFile(string relFilePathname)
    {            
        var path = Application.persistentDataPath + "/" + relFilePathname;
        string json = JsonConvert.SerializeObject(this);
        // FileMode.Create replaces any existing file.
        using(var sw = new StreamWriter(new FileStream(path, FileMode.Create))) {
            sw.Write(json);
        }
    }
}

} // DrabeTo
