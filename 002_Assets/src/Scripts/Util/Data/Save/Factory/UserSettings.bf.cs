/*
 * Holds the settings version, graphics quality, gamepad switch and gamepad mappings, and converts
 * them to and from Boomlagoon JSON. QualityLevel and GamepadMappings are nested through their own
 * JsonValue conversions.
 */
using UnityEngine;
using Boomlagoon.Json;


[System.Serializable]
[JsonFactoryAttribute]
public class UserSettings
{
    public int version; // 1
    /// <summary>
    /// Initialized so that on a new instance toJson, which converts graphics and gamepad through
    /// their operators, has objects to convert.
    /// </summary>
    public QualityLevel graphics = new QualityLevel(); // 2
    public bool disableGamepad; // 3
    public GamepadMappings gamepad = new GamepadMappings(); // 4

    public Boomlagoon.Json.JsonObject toJson()
    {
        Boomlagoon.Json.JsonObject _usersettings = new Boomlagoon.Json.JsonObject();
        _usersettings.Add("version", (double)this.version); 
        _usersettings.Add("graphics", this.graphics); 
        _usersettings.Add("disableGamepad", (bool)this.disableGamepad); 
        _usersettings.Add("gamepad", this.gamepad); 
        return _usersettings;
    }

    public void fromJson(Boomlagoon.Json.JsonObject _json)
    {
        JsonValue _fromJsonSingleObject;
        if (_json.TryGetValue("version", out _fromJsonSingleObject)) { version = (int)_fromJsonSingleObject; } 
        // The cast builds a new QualityLevel and replaces the current one, while the existing
        // instance stays when "graphics" is absent. gamepad follows the same rule.
        if (_json.TryGetValue("graphics", out _fromJsonSingleObject)) { graphics = (QualityLevel)_fromJsonSingleObject; } 
        if (_json.TryGetValue("disableGamepad", out _fromJsonSingleObject)) { disableGamepad = (bool)_fromJsonSingleObject; } 
        if (_json.TryGetValue("gamepad", out _fromJsonSingleObject)) { gamepad = (GamepadMappings)_fromJsonSingleObject; } 

    }

    public static implicit operator Boomlagoon.Json.JsonValue(UserSettings value)
    {
      return new Boomlagoon.Json.JsonValue(value.toJson());
    }

    public static implicit operator UserSettings(Boomlagoon.Json.JsonValue value)
    {
      UserSettings result = new UserSettings();
      result.fromJson(value.Object);
      return result;
    }


}
