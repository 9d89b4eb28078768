/*
 * Groups one graphics quality setting: a name, texture quality, antialiasing, vSync and
 * anisotropic filtering, converted to and from Boomlagoon JSON. UserSettings stores one under
 * "graphics" through the implicit operators.
 */
using System;
using UnityEngine;
using Boomlagoon.Json;


[System.Serializable]
[JsonFactoryAttribute]
public class QualityLevel
{
    public string name; // 1
    public Quality.TextureQuality textureQuality; // 2
    public Quality.Antialiasing antialiasing; // 3
    public bool vSync; // 4
    public bool anisotropicFiltering; // 5

    public Boomlagoon.Json.JsonObject toJson()
    {
        Boomlagoon.Json.JsonObject _qualitylevel = new Boomlagoon.Json.JsonObject();
        _qualitylevel.Add("name", (string)this.name); 
        // Both enums go through the Enum conversion when written and are read back by casting to
        // int before the enum cast.
        _qualitylevel.Add("textureQuality", (Enum)this.textureQuality); 
        _qualitylevel.Add("antialiasing", (Enum)this.antialiasing); 
        _qualitylevel.Add("vSync", (bool)this.vSync); 
        _qualitylevel.Add("anisotropicFiltering", (bool)this.anisotropicFiltering); 
        return _qualitylevel;
    }

    public void fromJson(Boomlagoon.Json.JsonObject _json)
    {
        JsonValue _fromJsonSingleObject;
        if (_json.TryGetValue("name", out _fromJsonSingleObject)) { name = (string)_fromJsonSingleObject; } 
        if (_json.TryGetValue("textureQuality", out _fromJsonSingleObject)) { textureQuality = (Quality.TextureQuality)((int)_fromJsonSingleObject); } 
        if (_json.TryGetValue("antialiasing", out _fromJsonSingleObject)) { antialiasing = (Quality.Antialiasing)((int)_fromJsonSingleObject); } 
        if (_json.TryGetValue("vSync", out _fromJsonSingleObject)) { vSync = (bool)_fromJsonSingleObject; } 
        if (_json.TryGetValue("anisotropicFiltering", out _fromJsonSingleObject)) { anisotropicFiltering = (bool)_fromJsonSingleObject; } 

    }

    /// <summary>
    /// Copies every setting except name, so the target keeps its own name. _other must not be null,
    /// since its fields are read directly.
    /// </summary>
    public void copyFrom(QualityLevel _other)
    {
        this.textureQuality = _other.textureQuality;
        this.antialiasing = _other.antialiasing;
        this.vSync = _other.vSync;
        this.anisotropicFiltering = _other.anisotropicFiltering;
    }

    public static implicit operator Boomlagoon.Json.JsonValue(QualityLevel value)
    {
      return new Boomlagoon.Json.JsonValue(value.toJson());
    }

    /// <summary>
    /// Returns a new instance. Keys absent from the JSON leave name null, both enums at their zero
    /// value and both flags false.
    /// </summary>
    public static implicit operator QualityLevel(Boomlagoon.Json.JsonValue value)
    {
      QualityLevel result = new QualityLevel();
      result.fromJson(value.Object);
      return result;
    }


}
