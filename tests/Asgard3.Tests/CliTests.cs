using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Asgard3.Core;
using Asgard3.Core.BattleNetClient;
using Asgard3.Core.XML;
using Xunit;

namespace Asgard3.Tests
{
    /// <summary>
    /// The console program's Bot, loaded as BotCore.LoadProfile does.
    /// </summary>
    [Collection("server")]
    public class CliTests
    {
        readonly ServerFixture server;

        public CliTests(ServerFixture server)
        {
            this.server = server;
        }

        [Fact]
        public void ConsoleBotAnswersCommandsOnlyToUsersItsDatabaseAllows()
        {
            // The third argument gives cliguest an entry in the bot's database; clistranger has
            // none. The empty array loads no plugins.
            using (var host = new ConsoleHost(server.Profile("clibot", channel: "CliRoom"), new string[0], "cliguest:G"))
            using (var guest = new ChatClient(server.Profile("cliguest", channel: "CliRoom")).Connect("CliRoom"))
            using (var stranger = new ChatClient(server.Profile("clistranger", channel: "CliRoom")).Connect("CliRoom"))
            {
                host.Bot.Con.Connect();
                guest.WaitFor("Join clibot: RATS");
                string answer = Functions.BotVersion + " by Jaro Venn";

                // The stranger's command is sent first. By the time the guest's answer arrives,
                // the stranger's has been handled, so its missing whisper means a refusal.
                stranger.Client.EnqueueMessage(".ver");
                guest.Client.EnqueueMessage(".ver");
                guest.WaitFor("Whisper clibot: " + answer);
                Assert.DoesNotContain(stranger.Lines.ToList(), l => l.StartsWith("Whisper clibot"));

                // Typed at the console: runs locally and answers into the channel.
                Assert.True(host.Bot.IsCommand("/ver"));
                stranger.WaitFor("Talk clibot: " + answer);

                // A lockdown file in the working folder is listed by its name.
                File.WriteAllText(Path.Combine(host.Folder, "lockdown-IX86-00.mpq"), "");
                Assert.Equal(new List<string> { "lockdown-IX86-00.mpq" }, Functions.RelocatedLockdown());
            }
            // createclan's fields are split on ';', so its line is not split into commands.
            using (var host = new ConsoleHost(server.Profile("cliclan", BattleNetGame.W3XP, "CliClans"), new string[0], "clichief:R"))
            using (var chief = new ChatClient(server.Profile("clichief", BattleNetGame.W3XP, "CliClans")).AcceptClanInvitations().Connect("CliClans"))
            using (var mate = new ChatClient(server.Profile("climate", BattleNetGame.W3XP, "CliClans")).AcceptClanInvitations().Connect("CliClans"))
            {
                host.Bot.Con.Connect();
                Assert.True(SpinWait.SpinUntil(() => host.Bot.Con.CurrentChannel == "CliClans", 10000), "the bot in its channel");
                // Whispered to the bot. The fields are separated by ';', which must not be read as
                // command separators.
                chief.Client.EnqueueMessage("/w cliclan .createclan clichief climate;CLI;Cli Clan");
                // CurrentClan holds the tag, CLI, once the clan is founded.
                Assert.True(SpinWait.SpinUntil(() => host.Bot.Con.CurrentClan == "CLI", 10000), "the clan founded");
            }
        }

        [Fact]
        public void APasswordChangedAtLogonIsSavedToTheProfile()
        {
            // A first logon makes sure the account exists before the change.
            using (new ChatClient(server.Profile("clipass")).Connect())
            {
            }
            var profile = server.Profile("clipass");
            profile.ChangePassword = true;
            profile.NewPassword = "changed";
            using (var host = new ConsoleHost(profile, new string[0]))
            {
                // XmlSerializer reports a bad or partly written document as
                // InvalidOperationException. That is read as "not saved yet" and gives null.
                Func<ProfileDatabase> saved = () =>
                {
                    try
                    {
                        using (var reader = new StreamReader(Path.Combine(host.Folder, "Profiles", "clipass.xml")))
                            return (ProfileDatabase)Functions.XmlBotProfile.Deserialize(reader);
                    }
                    catch (InvalidOperationException)
                    {
                        return null;
                    }
                };
                host.Bot.Con.Connect();
                // The ?. covers the null returned while the file cannot be read.
                Assert.True(SpinWait.SpinUntil(() => saved()?.ConnectionSettings.password == "changed", 10000), "the new password saved");
                Assert.False(saved().ConnectionSettings.ChangePassword);
            }
        }

        [Fact]
        public void AProfileMadeByMakeConfigLoadsAndTheProgramGoesOn()
        {
            // A fresh folder for each run, so /make-config starts from an empty directory. It is
            // deleted with its contents in the finally.
            string dir = Path.Combine(Path.GetTempPath(), "asgard3-cli-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                // Made, reloaded and listed; then a fresh start loads the saved file.
                RunCli(dir, "/make-config", "/reload-profiles", "/profiles");
                Assert.True(File.Exists(Path.Combine(dir, "Profiles", "default.xml")));
                // A second process loads the file saved by the first run.
                RunCli(dir, "/profiles");
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        static void RunCli(string dir, params string[] commands)
        {
            // The program lies four folders above the test output, in bin, and is started under
            // mono.
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..", "bin", "Asgard3CLI.exe");
            var lines = new List<string>();
            var cli = new Process { StartInfo = new ProcessStartInfo("mono", "\"" + exe + "\"")
                { WorkingDirectory = dir, UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true } };
            // e.Data is null when the output stream ends, hence the null check in the wait below.
            cli.OutputDataReceived += (s, e) => { lock (lines) lines.Add(e.Data); };
            try
            {
                cli.Start();
                cli.BeginOutputReadLine();
                foreach (var command in commands)
                    cli.StandardInput.WriteLine(command);
                // Both runs end with /profiles, which prints the "[0] " line. The 30 s allows for
                // a cold start of the process.
                Assert.True(SpinWait.SpinUntil(() => { lock (lines) return lines.Any(l => l != null && l.StartsWith("[0] ")); }, 30000), "/profiles lists the bot");
                cli.StandardInput.WriteLine("/quit");
                Assert.True(cli.WaitForExit(10000), "/quit ends the program");
            }
            finally
            {
                // Killed only if /quit did not end the process, so it does not outlive the test.
                if (!cli.HasExited)
                    cli.Kill();
            }
        }
    }
}
