/*
 * Checks that reloading the main menu leaves one of each object that lives across scenes, with a
 * new Host in place of the old one. Also checks that the host refuses a lobby with a bad name,
 * password or player count.
 */
using System.IO;
using System.Linq;
using CoAdapt.Launcher;
using Taldatec.CoAdapt.Audio;
using Taldatec.CoAdapt.UI;
using Taldatec.CoAdapt.UI.MainMenu;
using Taldatec.CoAdapt.Workshop;
using UnityEngine;
using Xunit;

namespace CoAdapt.Tests
{
    public class LauncherTests
    {
        [Fact]
        public void MainMenuReloadKeepsOneOfEachPersistentObject()
        {
            Game.Start();
            // Kept so the test can check that the reload keeps this same instance while the Host
            // found here is destroyed.
            MainMenuInitializer initializer = MainMenuInitializer.Instance;
            Host host = Object.FindObjectOfType<Host>();

            SceneLoader.Instance.LoadMainMenu();
            Engine.Step(2);

            Assert.Single(Object.FindObjectsOfType<MainMenuInitializer>());
            Assert.Single(Object.FindObjectsOfType<SceneLoader>());
            Assert.Single(Object.FindObjectsOfType<Host>());
            Assert.Single(Object.FindObjectsOfType<AudioManager>());
            Assert.Single(Object.FindObjectsOfType<AudioSource>(), source => source.name == "MusicPlayer(Clone)");
            Assert.Same(initializer, MainMenuInitializer.Instance);
            // A destroyed UnityEngine object compares equal to null through its == operator,
            // though the reference is still held.
            Assert.True(host == null);
            var screen = new StringWriter();
            Device.Run("screen", screen);
            // The screen dump lists Host and Client under SceneLoader, so a new Host stands in for
            // the destroyed one.
            Assert.Contains("SceneLoader: SceneLoader, Host, Client", screen.ToString());
        }

        /// <summary>
        /// Each case breaks one rule with the others valid: a two-letter name, a password with '!',
        /// and a one-player lobby.
        /// </summary>
        [Theory]
        [InlineData("ab", "", 4, NetworkCommands.Responses.CREATE_LOBBY_INVALID_NAME)]
        [InlineData("Lobby1", "a!b", 4, NetworkCommands.Responses.CREATE_LOBBY_INVALID_PASSWORD)]
        [InlineData("Lobby1", "", 1, NetworkCommands.Responses.CREATE_LOBBY_INVALID_MAXPLAYERS)]
        public void HostRefusesABadLobby(string name, string password, int maxPlayers, string expected)
        {
            Game.Start();
            string response = null;

            // The callback stores the response, which is asserted as soon as StartHost returns, so
            // the refusal must come within the call.
            Object.FindObjectOfType<Host>().StartHost(50123, name, password, maxPlayers, r => response = r);

            Assert.Equal(expected, response);
        }
    }
}
