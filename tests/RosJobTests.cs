using RosMessageTypes.Nordetia;
using RosMessageTypes.Std;
using UnityEngine;
using Xunit;

public class RosJobTests
{
    // Job 1: `control 50 0` drives the car along +Z at 5 m/s; `control -30 20` backs and turns.
    [Fact]
    public void ControlCommandsDriveTheCar()
    {
        using var ros = new RosListener();
        Sim.Build(ros.Port);
        Assert.True(Sim.Until(() => Sim.Get<ROSConnector>("Car").IsConnected()));
        ros.Send("/vehicle/Control", new NordetiaMotorMsg(new HeaderMsg(), 0f, 50f));
        Sim.Seconds(2);
        var car = Sim.Get<Rigidbody>("Car");
        Assert.Equal(5f, car.linearVelocity.z, 1);
        Assert.True(car.position.z > 5f);
        ros.Send("/vehicle/Control", new NordetiaMotorMsg(new HeaderMsg(), 20f, -30f));
        Sim.Seconds(2);
        Assert.True(car.linearVelocity.z < 0f);
        Assert.NotEqual(0f, car.rotation.eulerAngles.y, 1);
    }
}
