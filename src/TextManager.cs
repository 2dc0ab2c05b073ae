using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Gives the texts of the current language. Each language is a file in Resources/Languages with
/// one "key=text" per line; a key the language lacks is given back as it is.
/// </summary>
public static class TextManager {

    static Dictionary<string, string> texts;

    public static string GetText(string key){
        // The first answer loads the stored language, English when none is stored.
        if(texts == null){
            LoadLanguage(PlayerPrefs.GetString("Language", "English"));
        }
        string text;
        if(texts.TryGetValue(key, out text)){
            return text;
        }
        return key;
    }

    public static void LoadLanguage(string language){
        texts = new Dictionary<string, string>();
        TextAsset file = Resources.Load<TextAsset>("Languages/" + language);
        if(file == null){
            return;
        }
        foreach(string line in file.text.Split('\n')){
            int split = line.IndexOf('=');
            if(split > 0){
                texts[line.Substring(0, split)] = line.Substring(split + 1).TrimEnd('\r');
            }
        }
    }
}
