/*
 * Saves and restores WPF window bounds, keyed by each window type's full name, in
 * WindowPositions.par in the host user folder. Both load and save read the whole file through
 * ReadPositions; save then rewrites every entry, so one window's save keeps the others' entries.
 * The path needs SharedCode.Initialize first, because SharedCode.MyMwPdmApi is null before it.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Windows;

/// <summary>
/// Keeps each window's position and size, by its type name, in a file in the host's user folder.
/// </summary>
public class WindowsManager : IWindowsManager
{
    private string PositionsFile
    {
        get { return Path.Combine(SharedCode.MyMwPdmApi.MyUserFolder, "WindowPositions.par"); }
    }

    /// <summary>
    /// Lines of the form TypeName=Left,Top,Width,Height; a missing file gives no lines.
    /// </summary>
    private Dictionary<string, string> ReadPositions()
    {
        Dictionary<string, string> positions = new Dictionary<string, string>();
        if (File.Exists(PositionsFile))
        {
            foreach (string line in File.ReadAllLines(PositionsFile))
            {
                // Splitting at the first '=' only keeps the value whole; lines without '=' are
                // skipped, and a type name given twice keeps its last value.
                string[] pair = line.Split(new char[] { '=' }, 2);
                if (pair.Length == 2)
                {
                    positions[pair[0]] = pair[1];
                }
            }
        }
        return positions;
    }

    public void LoadWindowPosition(Window win)
    {
        string position;
        if (ReadPositions().TryGetValue(win.GetType().FullName, out position))
        {
            string[] values = position.Split(',');
            double[] bounds = new double[4];
            // A malformed entry, such as three numbers or one that does not parse in the invariant
            // culture, leaves the window's own placement untouched; '120.5,80,640,480' gives Left
            // 120.5, Top 80, Width 640, Height 480.
            if (values.Length != 4)
            {
                return;
            }
            for (int i = 0; i < 4; i++)
            {
                if (!double.TryParse(values[i], NumberStyles.Float, CultureInfo.InvariantCulture, out bounds[i]))
                {
                    return;
                }
            }
            win.WindowStartupLocation = WindowStartupLocation.Manual;
            win.Left = bounds[0];
            win.Top = bounds[1];
            win.Width = bounds[2];
            win.Height = bounds[3];
        }
    }

    public void SaveWindowPosition(Window win)
    {
        Dictionary<string, string> positions = ReadPositions();
        // RestoreBounds gives the normal-state bounds, so a maximized or minimized window still
        // saves a usable position and size.
        Rect bounds = win.RestoreBounds;
        positions[win.GetType().FullName] = string.Format(CultureInfo.InvariantCulture, "{0},{1},{2},{3}", bounds.Left, bounds.Top, bounds.Width, bounds.Height);
        List<string> lines = new List<string>();
        foreach (KeyValuePair<string, string> pair in positions)
        {
            lines.Add(pair.Key + "=" + pair.Value);
        }
        File.WriteAllLines(PositionsFile, lines);
    }

    public bool LoadCurrentWindowsPositions(string thisFileName)
    {
        return false;
    }

    public bool ResetAllWindowsPositions()
    {
        return false;
    }

    public bool SaveCurrentWindowsPositions(string thisFileName)
    {
        return false;
    }
}
