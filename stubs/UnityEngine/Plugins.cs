// Stand-in for the engine project's plug-ins: CodeStage.AntiCheat.ObscuredTypes (values kept plainly), ZPlayerPrefs (over PlayerPrefs, plainly) and the Language/LanguageCode localisation.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

namespace CodeStage.AntiCheat.ObscuredTypes
{
    [Serializable]
    public struct ObscuredInt
    {
        int value;
        public static implicit operator int(ObscuredInt o) { return o.value; }
        public static implicit operator ObscuredInt(int v) { return new ObscuredInt { value = v }; }
        public override string ToString() { return value.ToString(); }
    }

    [Serializable]
    public struct ObscuredFloat
    {
        float value;
        public static implicit operator float(ObscuredFloat o) { return o.value; }
        public static implicit operator ObscuredFloat(float v) { return new ObscuredFloat { value = v }; }
        public override string ToString() { return value.ToString(); }
    }

    [Serializable]
    public struct ObscuredDouble
    {
        double value;
        public static implicit operator double(ObscuredDouble o) { return o.value; }
        public static implicit operator ObscuredDouble(double v) { return new ObscuredDouble { value = v }; }
        public override string ToString() { return value.ToString(); }
    }
}

public static class ZPlayerPrefs
{
    public static int GetInt(string key, int defaultValue = 0, bool decrypt = false) { return PlayerPrefs.GetInt(key, defaultValue); }
    public static void SetInt(string key, int value) { PlayerPrefs.SetInt(key, value); }
    public static void Save() { PlayerPrefs.Save(); }
}

public enum LanguageCode { EN, RU }

// The game's sheets are files Languages/<sheet>.txt of KEY=text lines beside the program; a key a sheet lacks comes back as the key itself.
public static class Language
{
    static readonly Dictionary<string, Dictionary<string, string>> sheets = new Dictionary<string, Dictionary<string, string>>();

    public static string Get(string key) { return Get(key, "Localisation"); }

    public static string Get(string key, string sheet)
    {
        Dictionary<string, string> lines;
        if (!sheets.TryGetValue(sheet, out lines))
        {
            string file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Languages", sheet + ".txt");
            sheets[sheet] = lines = File.Exists(file) ? File.ReadAllLines(file).Select(l => l.Split(new[] { '=' }, 2)).Where(p => p.Length == 2).ToDictionary(p => p[0].Trim(), p => p[1]) : new Dictionary<string, string>();
        }
        string text;
        return lines.TryGetValue(key, out text) ? text : key;
    }
}
