using System;
using System.Linq;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

[Collection("scene")]
public class Probe : InScene
{
    readonly ITestOutputHelper o;
    public Probe(ITestOutputHelper o) { this.o = o; }

    [Fact]
    public void Look()
    {
        Promo.List = "<apps><app><id>a1</id><repeat>2</repeat><image>http://promo.example/img.png</image><package>http://store.example/x</package></app></apps>";
        for (int i = 0; i < 300; i++) { Frames(1); System.Threading.Thread.Sleep(2); }
        o.WriteLine(Logged());
        o.WriteLine(string.Join(",", Engine.SceneObjects().Where(g => g.activeInHierarchy).Select(g => g.name)));
    }
    [Fact]
    public void Look2()
    {
        Wait(4);
        o.WriteLine(Logged());
    }
}
