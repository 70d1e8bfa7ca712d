using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Reflection.Emit;
using CALBERIA.Example;
using StandIn;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CALBERIA.Tests
{
    /// <summary>
    /// Plays the game as the example does: one stand-in server on a free loopback port for the run, and
    /// the example's game scene built anew for each test, with the statics a new process would have.
    /// </summary>
    public static class Play
    {
        public static readonly string DataPath = Path.Combine(Path.GetTempPath(), "calberia-tests-" + Guid.NewGuid().ToString("N"));
        public static readonly StandInServer Server = StartServer();

        private static StandInServer StartServer()
        {
            Directory.CreateDirectory(DataPath);
            AppDomain.CurrentDomain.ProcessExit += (sender, e) => Directory.Delete(DataPath, true);
            // The evaluation tool saves its recording under the working directory.
            Directory.SetCurrentDirectory(DataPath);
            Environment.SetEnvironmentVariable("PERSISTENT_DATA_PATH", DataPath);
            StandInServer server = new StandInServer();
            server.Start(0);
            Environment.SetEnvironmentVariable("OPENAI_BASE_URL", server.BaseUrl + "/v1");
            Environment.SetEnvironmentVariable("WEB_REQUEST_HOST", server.BaseUrl);
            return server;
        }

        /// <summary>
        /// A new game scene; by default it waits until the world is generated and the first boss stands.
        /// </summary>
        public static void NewGame(bool waitForWorld = true)
        {
            Environment.SetEnvironmentVariable("STANDIN_DATE", null);
            Environment.SetEnvironmentVariable("WEB_REQUEST_HOST", Server.BaseUrl);
            Engine.Reset();
            ResetStatics();
            Scenes.Game();
            if (waitForWorld)
                Until(() => TerrainNoiseGen.instance.FinalSnowPositions.Count > 0 && BossManager.instance.BossRef != null);
        }

        /// <summary>
        /// Runs frames until the condition holds; replies from the server arrive between frames.
        /// </summary>
        public static void Until(Func<bool> condition, double seconds = 20)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!condition())
            {
                Assert.True(watch.Elapsed.TotalSeconds < seconds, "timed out");
                Engine.Step();
                System.Threading.Thread.Sleep(1);
            }
        }

        public static void Frames(int frames, params KeyCode[] keys)
        {
            foreach (KeyCode key in keys)
                Input.SetKey(key, true);
            Engine.RunFrames(frames);
            Input.ReleaseAll();
        }

        public static void Press(KeyCode key)
        {
            Frames(1, key);
            Engine.Step();
        }

        public static T Find<T>() where T : UnityEngine.Object
        {
            return UnityEngine.Object.FindFirstObjectByType<T>();
        }

        public static T Field<T>(object target, string name)
        {
            return (T)target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).GetValue(target);
        }

        public static PlayerStatsSO Stats => PlayerStatManager.instance.playerStats;

        /// <summary>
        /// What a new process has: every static of the game's types back to its initial value.
        /// </summary>
        private static void ResetStatics()
        {
            foreach (Type type in typeof(Entity).Assembly.GetTypes())
            {
                if (type.IsGenericTypeDefinition)
                    continue;
                foreach (FieldInfo field in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                    if (!field.IsLiteral && !field.IsInitOnly)
                        field.SetValue(null, field.FieldType.IsValueType ? Activator.CreateInstance(field.FieldType) : null);
                if (type.TypeInitializer != null)
                    RunTypeInitializer(type);
            }
        }

        /// <summary>
        /// Runs the static constructor's body again: ConstructorInfo.Invoke does nothing once the type is initialized.
        /// </summary>
        private static void RunTypeInitializer(Type type)
        {
            DynamicMethod method = new DynamicMethod("Rerun" + type.Name, null, Type.EmptyTypes, type, true);
            ILGenerator il = method.GetILGenerator();
            il.Emit(OpCodes.Call, type.TypeInitializer);
            il.Emit(OpCodes.Ret);
            method.Invoke(null, null);
        }
    }
}
