// Stand-in for the outside INIParser helper that ConfigMgr reads config.ini with.
// Written here from its callers; the reading is handed on to ini-parser-netstandard.
using System.IO;
using IniParser;
using IniParser.Model;

public class INIParser
{
    private IniData data;

    /// <summary>
    /// A missing file reads as empty.
    /// </summary>
    public void Open(string path)
    {
        data = File.Exists(path) ? new FileIniDataParser().ReadFile(path) : new IniData();
    }

    public int ReadValue(string section, string key, int defaultValue)
    {
        int value;
        return data != null && int.TryParse(data[section]?[key], out value) ? value : defaultValue;
    }

    public void Close()
    {
        data = null;
    }
}
