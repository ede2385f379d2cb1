/*
 * Parses command-line style arguments against a set of names declared beforehand, then reads each
 * one back as text, a path, a number or a flag. Defines must run, directly or through the
 * constructor, before Parse, because Parse stores only names already present and fails otherwise.
 * The dictionary is static, so every ArgPaser instance shares it and each constructor replaces it.
 * The string "-" plays two roles: as a name it holds a value given without a switch, and as a
 * value it marks a switch given with no value.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;

public class ArgPaser
{
    static Dictionary<string, string> Parameters;

    public ArgPaser()
    {
        Parameters = new Dictionary<string, string>();
    }
    public ArgPaser( params string[] args )
    {
        Parameters = new Dictionary<string, string>();

        Defines( args );
    }

    private string DefineOnly = "-";

    /// <summary>
    /// Clears earlier definitions and results, then adds each non-blank name with an empty value,
    /// which IsNull later reads as never given; a repeated name makes Dictionary.Add throw.
    /// </summary>
    public void Defines( params string[] args )
    {
        Parameters.Clear();

        foreach (string param in args)
        {
            string p = param.Trim();

            if( p.Length > 0 )
                Parameters.Add(param, string.Empty);
        }
    }

    /// <summary>
    /// Keeps one pending switch and one pending value, and returns how many names were set, or -1
    /// for a bare value when "-" is undefined, -2 for an undefined switch with no value, -3 for an
    /// undefined switch with a value. Switch names are upper-cased, so only upper-case definitions
    /// match. With "-", "IN" and "V" defined, -v -in a.txt sets V to "-", then IN to "a.txt", and
    /// returns 2.
    /// </summary>
    public int Parse(params string[] args)
    {
        int result = 0;

        string key = string.Empty;
        string value = string.Empty;

        for (int i = 0; i < args.Length; i++)
        {
            if (args[i][0] == '-' || args[i][0] == '/')
            {
                // A leading '-' or '/' marks a switch; a value still pending here was given
                // without a switch, so it goes under "-".
                if (value != string.Empty)
                {
                    if (Parameters.ContainsKey(DefineOnly))
                    {
                        Parameters[DefineOnly] = value;
                        result ++;
                        value = string.Empty;
                    }
                    else
                        return -1;
                }

                // A second switch while one is pending means the first had no value, so it is
                // stored as a flag before the new switch takes its place.
                if (key == string.Empty)
                {
                    key = args[i].Substring(1).ToUpper();
                }
                else if (Parameters.ContainsKey(key))
                {
                    Parameters[key] = DefineOnly;
                    result ++;
                    key = args[i].Substring(1).ToUpper();
                    value = string.Empty;
                }
                else
                    return -2;
            }
            else
                value = args[i];

            // A switch followed by a value completes a pair, and both pending slots are cleared.
            if (key.Length > 0 && value.Length > 0)
            {
                if (Parameters.ContainsKey(key))
                {
                    Parameters[key] = value;
                    result ++;
                    key = string.Empty;
                    value = string.Empty;
                }
                else
                    return -3;
            }
        }
        // A bare value or switch left over at the end is stored the same way as inside the loop.
        if (value.Length > 0)
        {
            if (Parameters.ContainsKey(DefineOnly))
            {
                Parameters[DefineOnly] = value;
                result++;
            }
            else
                return -1;
        }
        if (key.Length > 0)
        {
            if (Parameters.ContainsKey(key))
            {
                Parameters[key] = DefineOnly;
                result++;
            }
            else
                return -2;
        }

        return result;
    }

    /// <summary>
    /// Reading a name that was never defined throws KeyNotFoundException, while setting one adds
    /// it.
    /// </summary>
    public string this[string param]
    {
        get { return Parameters[param]; }
        set { Parameters[param] = value; }
    }

    /// <summary>
    /// Returns the longest prefix whose UTF-8 encoding fits in size bytes, dropping one character
    /// at a time: "äbc" with size 2 tries 4, then 3, then 2 bytes and returns "ä".
    /// </summary>
    public string StringValue(string param, int size)
    {
        string strValue = StringValue(param);
        string strPrefix = string.Empty;
        for (int i = strValue.Length; i > 0; i--)
        {
            strPrefix = strValue.Substring(0, i);
            if( Encoding.UTF8.GetByteCount(strPrefix) <= size )
                break;
        }

        return strPrefix;
    }
    public string StringValue(string param)
    {
        // A flag stores "-", which comes back as empty text.
        string val = Parameters[param];
        if (val == DefineOnly)
            return string.Empty;
        else
            return val;
    }
    public string PathValue(string param)
    {
        return Path.GetFullPath(Parameters[param]);
    }
    public int IntegerValue(string param)
    {
        // int.Parse throws on non-numeric text; IsInteger tests the same text without throwing.
        return int.Parse(Parameters[param]);
    }
    public bool BoolValue(string param)
    {
        // A switch given alone or with the value 1 reads as true; anything else, including 0,
        // reads as false.
        return Parameters[param] == DefineOnly || Parameters[param] == "1";
    }

    public bool IsPath(string param)
    {
        return File.Exists(Parameters[param]);
    }
    public bool IsInteger(string param)
    {
        int val;
        return int.TryParse(Parameters[param], out val);
    }
    public bool IsBoolean(string param)
    {
        // Accepts the values BoolValue understands, plus a name that was never given.
        return Parameters[param] == "" || Parameters[param] == DefineOnly || Parameters[param] == "0" || Parameters[param] == "1";
    }
    public bool IsEmpty(string param)
    {
        // True for a name never given or given as a bare switch, whereas IsNull is true only for a
        // name never given.
        return Parameters[param] == "" || Parameters[param] == DefineOnly;
    }
    public bool IsNull(string param)
    {
        return Parameters[param] == "";
    }
}
