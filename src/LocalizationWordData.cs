/*
 * Holds one parsed table row: an integer ID and a list of Word values, one per language column.
 * TryCreateLocalizationElement is the only way to build one. It maps each column's position to a
 * Languages value, so the table's column order must match the enum's order.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Solrovik
{
    public class LocalizationWordData
    {
        private int                                 _id;
        private List<Word>                          _listLocalizations;
        
        public int                                  ID =>               _id;
        public List<Word>                           LocalizationsList => _listLocalizations;
        
        private LocalizationWordData(int id, List<Word> values)
        {
            _id                 = id;
            _listLocalizations  = values;
        }

        public static bool                          TryCreateLocalizationElement(string[] values, out LocalizationWordData result)
        {
            result = null;
            
            try
            {
                // A row whose first cell is not an integer, including an empty line, returns false
                // and is skipped.
                if (int.TryParse(values[0], out var tempId))
                {
                    var list = new List<Word>();
                        
                    for (var i = 1; i < values.Length; i++)
                    {
                        // Column i becomes language i − 1: for "12;Hello;Hallo", ID 12 gets
                        // (Languages)0 "Hello" and (Languages)1 "Hallo". Casting an int to an enum
                        // never throws, so extra columns become values past the last member.
                        list.Add(new Word((Languages)(i - 1), values[i]));
                    }
                        
                    result = new LocalizationWordData(tempId, list);
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (UnityException exception)
            {
                // Only UnityException is caught here; any other exception reaches the caller.
                Debug.LogError(exception.Message);
                return false;
            }
        }

        public struct Word
        {
            public Languages    Language    { get; }
            public string       Value       { get; }

            public Word(Languages language, string value)
            {
                Language            = language;
                Value               = value;
            }
        }
    }
}
