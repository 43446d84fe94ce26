/*
 * Saves and restores WPF window positions, one Window at a time or all at once under a given file
 * name.
 */
using System.Windows;

public interface IWindowsManager
{
    bool LoadCurrentWindowsPositions(string thisFileName);
    void LoadWindowPosition(Window win);
    bool ResetAllWindowsPositions();
    bool SaveCurrentWindowsPositions(string thisFileName);
    void SaveWindowPosition(Window win);
}
