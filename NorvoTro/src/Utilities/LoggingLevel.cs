namespace NorvoTro.Utilities
{

    // Do not redefine values
    public enum LoggingLevel { None = 0, Error = 1, Summary = 5, Detailed = 10, Code = 12, Debug = 15 };

}
