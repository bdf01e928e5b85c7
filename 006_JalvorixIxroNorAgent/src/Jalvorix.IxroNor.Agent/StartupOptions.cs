/*
 * Command-line switches parsed by the CommandLine library; both flags are optional and stay false
 * unless passed, for example "-s" or "--squirrel-firstrun".
 */
using CommandLine;

namespace Jalvorix.IxroNor.Agent;

public class StartupOptions
{
    [Option('s', "service", Required = false, Default = false, HelpText = "Start as a watchdog service")]
    public bool StartAsService { get; set; }

    [Option('f', "squirrel-firstrun", Required = false, Default = false, HelpText = "Identify app first run after install or update")]
    public bool FirstRun { get; set; }
}
