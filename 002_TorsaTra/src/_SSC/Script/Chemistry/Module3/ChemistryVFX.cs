/*
 * Builds two one-shot particle effects entirely in code: a falling powder burst and an upward
 * water splash. Each one sits on a new GameObject parented to the given transform. Both use
 * world-space simulation, no looping, no play on awake and a single burst with a zero continuous
 * rate, so nothing appears until the caller calls Play on the returned system. Neither method
 * destroys what it creates, so the caller owns the GameObject and its new material.
 */
using UnityEngine;

namespace _SSC.Script.Chemistry.Module3
{
    // --- পাউডার ও পানির ভিজ্যুয়াল ইফেক্ট জেনারেটর ---
    public static class ChemistryVFX
    {
        // ১. পাউডার ঢালার অংশ
        public static ParticleSystem CreatePowderPourVFX(Transform parentSpoon)
        {
            // Every call makes a fresh object, so repeated calls stack several effect children
            // under the same spoon.
            GameObject go = new GameObject("PowderPourVFX");
            go.transform.SetParent(parentSpoon);
            // চামচের মুখের একটু নিচে, কিছুটা সামনে
            go.transform.localPosition = new Vector3(0f, -0.05f, 0.1f); 
            // চামচ সাধারণত লম্বা করে আঁকা থাকে, তাই পাউডার নিচের দিকে পড়ানোর জন্য 90 ডিগ্রি ঘোরানো হয়েছে
            go.transform.localRotation = Quaternion.Euler(90f, 0f, 0f); 
            
            ParticleSystem ps = go.AddComponent<ParticleSystem>();
            ParticleSystemRenderer renderer = go.GetComponent<ParticleSystemRenderer>();
            // Each call builds its own Material from the shader rather than sharing one asset.
            renderer.material = new Material(Shader.Find("Particles/Standard Unlit"));

            var main = ps.main;
            main.duration = 1f;
            main.loop = false;
            main.startLifetime = new ParticleSystem.MinMaxCurve(0.6f, 0.8f);
            main.startSpeed = new ParticleSystem.MinMaxCurve(1.5f, 2.5f); // অভিকর্ষের টানে এক ঝলকে নিচে নামা
            main.startSize = new ParticleSystem.MinMaxCurve(0.01f, 0.03f); 
            main.startColor = new Color(0.95f, 0.95f, 0.95f, 0.8f);
            // World simulation space keeps particles falling from where they were emitted, even if
            // the spoon moves or turns afterwards.
            main.simulationSpace = ParticleSystemSimulationSpace.World;
            main.gravityModifier = 1.5f; 
            main.playOnAwake = false;

            var emission = ps.emission;
            emission.rateOverTime = 0f;
            // Because rateOverTime is zero, this burst at time 0 is the only emission: a random 40
            // to 60 particles once per Play.
            emission.SetBurst(0, new ParticleSystem.Burst(0f, 40, 60)); 

            var shape = ps.shape;
            shape.shapeType = ParticleSystemShapeType.Circle;
            shape.radius = 0.05f; // ছড়িয়ে পড়া ঠেকাতে রেডিয়াস কমিয়ে দেওয়া হয়েছে
            shape.angle = 10f;    // কোণ কমানো হয়েছে যাতে বাইরে না ছড়ায়

            var colorOverLifetime = ps.colorOverLifetime;
            colorOverLifetime.enabled = true;
            Gradient grad = new Gradient();
            // The colour keys stay white while alpha goes from 1 to 0. Multiplied by the start
            // alpha of 0.8, each particle fades from 0.8 opacity at birth to fully transparent by
            // the end of its 0.6 to 0.8 s life.
            grad.SetKeys(
                new GradientColorKey[] { new GradientColorKey(Color.white, 0.0f), new GradientColorKey(Color.white, 1.0f) },
                new GradientAlphaKey[] { new GradientAlphaKey(1.0f, 0.0f), new GradientAlphaKey(0.0f, 1.0f) }
            );
            colorOverLifetime.color = grad;

            return ps;
        }

        // ২. পানি ছিটানোর অংশ (প্রতি চামচ যোগ করার পর)
        public static ParticleSystem CreateWaterSplashVFX(Transform waterSurfacePoint)
        {
            GameObject go = new GameObject("WaterSplashVFX");
            go.transform.SetParent(waterSurfacePoint);
            go.transform.localPosition = Vector3.zero;
            // Rotating -90 degrees about X turns the local +Z axis, which is the cone's emission
            // axis, to point along the parent's up axis.
            go.transform.localRotation = Quaternion.Euler(-90f, 0f, 0f); // ওপরের দিকে তরল ছিটাবে
            
            ParticleSystem ps = go.AddComponent<ParticleSystem>();
            ParticleSystemRenderer renderer = go.GetComponent<ParticleSystemRenderer>();
            renderer.material = new Material(Shader.Find("Particles/Standard Unlit"));

            var main = ps.main;
            main.duration = 1f;
            main.loop = false;
            main.startLifetime = new ParticleSystem.MinMaxCurve(0.3f, 0.5f);
            main.startSpeed = new ParticleSystem.MinMaxCurve(0.5f, 1.5f); 
            main.startSize = new ParticleSystem.MinMaxCurve(0.02f, 0.06f); // তরল ফোঁটা
            main.startColor = new Color(0.8f, 0.9f, 1.0f, 0.7f);
            main.simulationSpace = ParticleSystemSimulationSpace.World;
            main.gravityModifier = 0.8f;
            main.playOnAwake = false;

            var emission = ps.emission;
            emission.rateOverTime = 0f;
            emission.SetBurst(0, new ParticleSystem.Burst(0f, 20, 30)); 

            var shape = ps.shape;
            shape.shapeType = ParticleSystemShapeType.Cone;
            shape.angle = 45f; 
            shape.radius = 0.1f;

            // পানি ছিটানোর ফোঁটাগুলো নিচের দিকে নামতে নামতে শেষে একেবারে মিলিয়ে যাবে (যেন তলার পানির সাথে মিশে গেছে)
            var sizeOverLifetime = ps.sizeOverLifetime;
            sizeOverLifetime.enabled = true;
            AnimationCurve curve = new AnimationCurve();
            curve.AddKey(0f, 0.5f);
            curve.AddKey(0.2f, 1f);
            curve.AddKey(1f, 0f);
            // The constant 1 scales the curve. A particle with start size 0.04 is 0.02 at birth,
            // reaches 0.04 at 20% of its life and shrinks to 0 by the end.
            sizeOverLifetime.size = new ParticleSystem.MinMaxCurve(1f, curve);

            return ps;
        }
    }
}
