/*
 * A recursive-descent reader with one cursor, _i, shared by all its methods. Each reader starts at
 * the current character and leaves _i just past what it read. Parse reads one value, skips
 * trailing whitespace and rejects any text left over. The problems it detects are thrown as
 * FormatException, with the cursor position in the message.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace PeakCasino.Layout
{
    /// <summary>
    /// Kleines JSON-Lesewerkzeug für die Layout-Datei. Objekte werden zu
    /// Dictionary&lt;string,object&gt;, Listen zu List&lt;object&gt;, Zahlen zu double, Text zu
    /// string, true/false/null zu bool/null. Genug für dieses Format, kein Allzweck.
    /// </summary>
    internal sealed class MiniJson
    {
        private readonly string _s;
        private int _i;
        /// <summary>
        /// The cursor _i starts at 0.
        /// </summary>
        private MiniJson(string s) => _s = s;

        public static object Parse(string json)
        {
            var p = new MiniJson(json);
            object v = p.Value();
            p.Skip();
            // For example, "{} x" throws here after the object has been read.
            if (p._i < p._s.Length) throw p.Error("Text nach dem Ende");
            return v;
        }

        private FormatException Error(string what)
            => new FormatException($"JSON: {what} bei Zeichen {_i}");

        private void Skip() { while (_i < _s.Length && char.IsWhiteSpace(_s[_i])) _i++; }

        private object Value()
        {
            Skip();
            if (_i >= _s.Length) throw Error("unerwartetes Ende");
            // Chooses the reader from the first character. Anything else is tried as a number, so
            // a stray letter ends in Number's "Wert erwartet".
            switch (_s[_i])
            {
                case '{': return Object();
                case '[': return Array();
                case '"': return String();
                // Expect checks only the word itself, so "truex" passes here and fails later at
                // the enclosing separator check or at Parse's trailing-text check.
                case 't': Expect("true");  return true;
                case 'f': Expect("false"); return false;
                case 'n': Expect("null");  return null;
                default:  return Number();
            }
        }

        private void Expect(string word)
        {
            // When fewer characters are left than the word has, the comparison is non-zero and
            // this throws.
            if (string.CompareOrdinal(_s, _i, word, 0, word.Length) != 0)
                throw Error($"'{word}' erwartet");
            _i += word.Length;
        }

        private Dictionary<string, object> Object()
        {
            var d = new Dictionary<string, object>();
            // Steps past '{' before looking for an empty object.
            _i++; Skip();
            if (_s[_i] == '}') { _i++; return d; }
            while (true)
            {
                Skip();
                string key = String();
                Skip();
                if (_s[_i] != ':') throw Error("':' erwartet");
                _i++;
                // With a repeated key, the later value replaces the earlier one.
                d[key] = Value();
                Skip();
                // After a comma the loop calls String, which requires '"', so a trailing comma as
                // in {"a":1,} throws.
                if (_s[_i] == ',') { _i++; continue; }
                if (_s[_i] == '}') { _i++; return d; }
                throw Error("',' oder '}' erwartet");
            }
        }

        private List<object> Array()
        {
            var l = new List<object>();
            _i++; Skip();
            if (_s[_i] == ']') { _i++; return l; }
            while (true)
            {
                l.Add(Value());
                Skip();
                if (_s[_i] == ',') { _i++; continue; }
                if (_s[_i] == ']') { _i++; return l; }
                throw Error("',' oder ']' erwartet");
            }
        }

        private string String()
        {
            if (_s[_i] != '"') throw Error("'\"' erwartet");
            _i++;
            var sb = new StringBuilder();
            while (_i < _s.Length)
            {
                char c = _s[_i++];
                if (c == '"') return sb.ToString();
                if (c != '\\') { sb.Append(c); continue; }
                // Only n, t, r and u are translated; any other escaped character is added as it
                // is, so \" gives a quote and \\ a backslash.
                char e = _s[_i++];
                switch (e)
                {
                    case 'n': sb.Append('\n'); break;
                    case 't': sb.Append('\t'); break;
                    case 'r': sb.Append('\r'); break;
                    case 'u': sb.Append((char)Convert.ToInt32(_s.Substring(_i, 4), 16)); _i += 4; break;
                    default:  sb.Append(e); break;
                }
            }
            throw Error("Zeichenkette nicht beendet");
        }

        private double Number()
        {
            int start = _i;
            while (_i < _s.Length && "+-0123456789.eE".IndexOf(_s[_i]) >= 0) _i++;
            if (start == _i) throw Error("Wert erwartet");
            // The invariant culture makes '.' the decimal point in every locale, and every number,
            // integers included, comes back as double.
            return double.Parse(_s.Substring(start, _i - start), NumberStyles.Float, CultureInfo.InvariantCulture);
        }
    }
}
