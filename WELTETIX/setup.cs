/*
 * Holds the section names MainWindow passes with each key when reading settings from its IniFile.
 */
namespace WELTETIX
{
    public class setup
    {
        public const string SOURCE_INI_FILE = @"C:\Users\user\source\FRPProg\FRPProg\bin\Debug\setup.ini";
        public const string SYSTEM = "system";
        public const string WINDOW = "window";
        public const string ROOM = "room";
    }
}
