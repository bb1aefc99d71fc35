// scratch
using System.IO;
using System.Linq;
using GameServer;
using UnityEngine;
using Xunit;

public class ServicesTests
{
    [Fact]
    public void Explore()
    {
        using (var play = new Play().ToHome())
        {
            play.Tap("HomeScreenUIManager.SettingsButtonPressed");
            play.Run(6);
            File.WriteAllLines("/tmp/services-scratch/log.txt", play.Log);
            File.WriteAllLines("/tmp/services-scratch/err.txt", play.Errors);
        }
    }
}
