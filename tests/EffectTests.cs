/*
 * Drives two effect components through simulated frames. SM_destroyThisTimed must destroy its
 * object five seconds after its Start, and SM_randomRotation must set a local rotation that stays
 * within each axis's maximum, turning about Y alone when no maximum is set.
 */
using UnityEngine;
using Xunit;

public class EffectTests : SceneTest
{
    [Fact]
    public void DestroyThisTimedDestroysItsObjectFiveSecondsAfterStart()
    {
        GameObject particle = new GameObject("particle");
        particle.AddComponent<SM_destroyThisTimed>();
        Frames(1, 0.5f);                  // Start runs at 0.5 s
        Frames(9, 0.5f);                  // 5.0 s
        // At 5.0 s, only 4.5 s have passed since Start, so the object must still exist.
        Assert.True(particle != null);
        Frames(1, 0.5f);                  // 5.5 s: five seconds after Start
        // Unity's overloaded == reports a destroyed object as null.
        Assert.True(particle == null);
    }

    /// <summary>
    /// Maps Unity's 0 to 360 euler angles onto -180 to 180, so 350 becomes -10 and the ranges can
    /// be checked on both sides of zero.
    /// </summary>
    static float Signed(float degrees) { return degrees > 180f ? degrees - 360f : degrees; }

    [Fact]
    public void RandomRotationTurnsWithinItsMaximumOnEachAxis()
    {
        bool turned = false;
        for (int i = 0; i < 20; i++)
        {
            SM_randomRotation rotation = new GameObject("effect").AddComponent<SM_randomRotation>();
            rotation.rotationMaxX = 20f;
            rotation.rotationMaxY = 30f;
            rotation.rotationMaxZ = 10f;
            Frames(1, 0.1f);
            Vector3 e = rotation.transform.localEulerAngles;
            Assert.InRange(Signed(e.x), -20.01f, 20.01f);
            Assert.InRange(Signed(e.y), -30.01f, 30.01f);
            Assert.InRange(Signed(e.z), -10.01f, 10.01f);
            // Across twenty random tries, at least one rotation must differ from zero, so a
            // component that never turns fails the test.
            turned |= e != Vector3.zero;
        }
        Assert.True(turned);

        // By default it turns about Y alone.
        SM_randomRotation byDefault = new GameObject("default").AddComponent<SM_randomRotation>();
        Frames(1, 0.1f);
        Assert.Equal(0f, Signed(byDefault.transform.localEulerAngles.x), 2);
        Assert.Equal(0f, Signed(byDefault.transform.localEulerAngles.z), 2);
    }
}
