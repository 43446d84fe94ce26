using GARVAREN.Common.Logging;

/// <summary>
/// What the ClearDirtyRevFlag parts share: the host's API object, the PDM's names, the database
/// connection, the log mediator and the window positions.
/// </summary>
public static class SharedCode
{
    private static LoggingMediator log;
    private static IWindowsManager winPositions;

    public static MwPDMApi.Application MyMwPdmApi { get; private set; }
    public static Localization Localizer { get; private set; }
    public static IDatabaseConnection DBConnection { get; private set; }

    /// <summary>
    /// The log mediator, made on first use so GARVAREN's calls find it before Initialize too.
    /// </summary>
    public static ILogger Log
    {
        get { return Mediator; }
    }

    private static LoggingMediator Mediator
    {
        get
        {
            if (log == null)
            {
                log = new LoggingMediator();
            }
            return log;
        }
    }

    /// <summary>
    /// Made on first use: only the WPF windows use it.
    /// </summary>
    public static IWindowsManager WinPositions
    {
        get
        {
            if (winPositions == null)
            {
                winPositions = new WindowsManager();
            }
            return winPositions;
        }
    }

    /// <summary>
    /// Attaches to the host and registers the application's logger; a second call does nothing.
    /// </summary>
    public static void Initialize(string appName)
    {
        if (MyMwPdmApi != null)
        {
            return;
        }
        MyMwPdmApi = new MwPDMApi.Application();
        Localizer = new Localization();
        DBConnection = new DBConnection();

        // The same choice as the mediator's own logger: type 1 is plain text, any other NLog.
        if (GARVAREN.SharedCode.General_Library.GetLoggingType() == 1)
        {
            Mediator.RegisterLogger(new GARVAREN_Logger_PlainText(appName));
        }
        else
        {
            Mediator.RegisterLogger(new GARVAREN_Logger_NLOG(appName));
        }
    }
}
