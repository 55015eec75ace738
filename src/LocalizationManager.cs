/*
 * Loads a delimited localization table from Resources and returns strings by numeric ID in the
 * current language. Awake restores the language saved in PlayerPrefs, or saves the default on a
 * first run. It then parses the file with ';' into LocalizationWordData rows.
 * ChangeCurrentLanguage raises CurrentLanguageChanged and saves the choice, so subscribers should
 * call GetWordByID again after each change.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Solrovik
{
    public class LocalizationManager : Singleton<LocalizationManager>
    {
        public event Action CurrentLanguageChanged;
        
        public List<LocalizationWordData>       LocalizationData                { get; private set; }   = new List<LocalizationWordData>();
        public Languages                        CurrentLanguage                                         = Languages.English;
        
        [Header("Пусть после папки Recources включая имя файла")]
        public string                           pathToFile                                              = "";
        
        private void                            Awake()
        {
            Initialize();
        }
        
        private void                            Initialize()
        {
            // A saved name that doesn't parse as a Languages value is ignored, and the inspector
            // value is kept.
            if(PlayerPrefs.HasKey("Language"))
            {
                if (Enum.TryParse(PlayerPrefs.GetString("Language"), out Languages value))
                {
                    CurrentLanguage = value;
                }
            }
            else
            {
                // Stored without PlayerPrefs.Save, so it reaches disk at the next save or on a
                // normal quit.
                PlayerPrefs.SetString("Language", CurrentLanguage.ToString());
            }
        
            // The path is relative to a Resources folder and has no extension, as Resources.Load
            // expects.
            var file = Resources.Load<TextAsset>(pathToFile);

            LocalizationData = GenerateLocalizationData(file, ';');
        }

        public List<LocalizationWordData>       GenerateLocalizationData(TextAsset file, char separator)
        {
            // Rows end with CRLF, CR or LF, so a table reads the same whichever line ends it was
            // saved with.
            var data = file.text.Split(new[] { "\r\n", "\r", "\n" }, StringSplitOptions.None);

            var list = new List<LocalizationWordData>();
        
            // Skips the first row as a header; the empty piece after a final line break has no ID
            // and is skipped, so a table with no final line break keeps its last row.
            for (int i = 1; i < data.Length; i++)
            {
                // Each row is split on the separator and passed to the row parser; rows whose
                // first cell is not numeric are dropped.
                if (LocalizationWordData.TryCreateLocalizationElement(data[i].Split(separator), out var localization))
                {
                    list.Add(localization);
                }
            }
        
            if(list.Count > 0)
            {
                return list;
            }
            else
            {
                // An empty file, or one in which no row has a numeric ID, throws and stops Awake.
                throw new UnityException("Localization data is not parse!!!");
            }
        }
        
        public string                           GetWordByID(int ID = 1)
        {
            if (LocalizationData != null && LocalizationData.Count > 0)
            {
                // If IDs repeat, the first matching row wins.
                var wordData = LocalizationData.Find((LocalizationWordData item) => { return item.ID == ID; });

                if (wordData != null)
                {
                    // If the row has no cell for the current language, Find returns a default Word
                    // and this yields null.
                    return wordData.LocalizationsList.Find((LocalizationWordData.Word item) => { return item.Language == CurrentLanguage; }).Value;
                }
                else
                {
                    // Returns a visible marker instead of throwing, so a missing ID shows up on
                    // screen.
                    return "!_There is no Localization_!";
                }
            }
            else
            {
                return "Localisation list not found!";
            }
        }

        public void                             ChangeCurrentLanguage(Languages newLanguage)
        {
            CurrentLanguage = newLanguage;
            // Listeners run before the choice is saved, but they already see the new
            // CurrentLanguage.
            CurrentLanguageChanged?.Invoke();
            SaveLanguageData();
        }

        private void                            SaveLanguageData()
        {
            PlayerPrefs.SetString("Language", CurrentLanguage.ToString());
            PlayerPrefs.Save();
        }
    }
}
