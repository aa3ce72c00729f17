/*
 * GetDictionary parses the CSV text into two stores that GetString and Find then read: table maps
 * each key to its row of translations, and languages holds the header names. GetString loads the
 * data itself through FileDownloader if it is called before any table exists. ParseCsv walks the
 * text one character at a time. Outside quotes it splits fields on commas and rows on newlines,
 * and it drops carriage returns.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;

// The localization table: a CSV whose header is "Key" then one column per Language name; fields with commas or
// quotes are quoted ("..." with "" for a quote). GetString answers in the player's language, else in the language
// GetDictionary was given, else with the key itself.
public class LocalizationManager : MonoBehaviour
{
    public static LocalizationManager instance;

    Dictionary<string, string[]> table;
    List<string> languages;
    /// <summary>
    /// Fallback language; replaced by the language passed to GetDictionary.
    /// </summary>
    string defaultLanguage = "English";

    void Awake()
    {
        if (instance == null)
        {
            instance = this;
        }
    }

    public Dictionary<string, string> GetDictionary(string data, string language)
    {
        List<List<string>> rows = ParseCsv(data);
        table = new Dictionary<string, string[]>();
        languages = new List<string>();
        defaultLanguage = language;

        if (rows.Count > 0)
        {
            // Column 0 of the header is the key column, so languages[i - 1] names column i. This
            // matches the row arrays built below, which also drop column 0.
            for (int i = 1; i < rows[0].Count; i++)
            {
                languages.Add(rows[0][i].Trim());
            }
        }
        for (int i = 1; i < rows.Count; i++)
        {
            // Rows with only a key, or with an empty key, are left out. A repeated key keeps its
            // last row.
            if (rows[i].Count > 1 && rows[i][0] != string.Empty)
            {
                table[rows[i][0]] = rows[i].GetRange(1, rows[i].Count - 1).ToArray();
            }
        }

        Dictionary<string, string> dictionary = new Dictionary<string, string>();
        foreach (string key in table.Keys)
        {
            // Find returns null for a missing or empty translation, and then the key itself is
            // used. For example, a key with an empty cell in the chosen language maps to its own
            // name.
            dictionary[key] = Find(key, language) ?? key;
        }
        Debug.Log("Localization: " + table.Count + " keys, " + languages.Count + " languages");
        return dictionary;
    }

    public string GetString(string key)
    {
        if (table == null)
        {
            GetDictionary(FileDownloader.LoadLanguageData(), defaultLanguage);
        }

        string language = PlayerData.Instance != null ? PlayerData.Instance.Language.ToString() : defaultLanguage;
        return Find(key, language) ?? Find(key, defaultLanguage) ?? key;
    }

    string Find(string key, string language)
    {
        string[] texts;
        int column = languages.IndexOf(language);
        // A row can be shorter than the header, so a column past the row's end counts as missing,
        // just like an empty cell.
        if (column < 0 || !table.TryGetValue(key, out texts) || column >= texts.Length || texts[column] == string.Empty)
        {
            return null;
        }
        return texts[column];
    }

    static List<List<string>> ParseCsv(string data)
    {
        List<List<string>> rows = new List<List<string>>();
        List<string> row = new List<string>();
        StringBuilder field = new StringBuilder();
        bool quoted = false;

        for (int i = 0; i < data.Length; i++)
        {
            char c = data[i];
            if (quoted)
            {
                // Inside quotes, a doubled quote becomes one literal quote and the second is
                // skipped. Commas and newlines inside quotes stay part of the text.
                if (c == '"' && i + 1 < data.Length && data[i + 1] == '"')
                {
                    field.Append('"');
                    i++;
                }
                else if (c == '"')
                {
                    quoted = false;
                }
                else
                {
                    field.Append(c);
                }
            }
            else if (c == '"')
            {
                quoted = true;
            }
            else if (c == ',')
            {
                row.Add(field.ToString());
                field.Length = 0;
            }
            else if (c == '\n')
            {
                row.Add(field.ToString());
                field.Length = 0;
                rows.Add(row);
                row = new List<string>();
            }
            else if (c != '\r')
            {
                field.Append(c);
            }
        }
        // Adds the last row when the data does not end in a newline. A trailing newline leaves
        // nothing pending, so no empty row is added.
        if (field.Length > 0 || row.Count > 0)
        {
            row.Add(field.ToString());
            rows.Add(row);
        }
        return rows;
    }
}
