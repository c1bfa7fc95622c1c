/*
 * Checks third-party pieces the game builds on. The INI parsers must carry edited values through
 * string and stream round trips. A tile-map demo script must paint a two-by-two checker within one
 * frame. Two post-processing effects must push their settings into property sheets and record
 * their blit passes on a command buffer. Each test runs between two world resets, so engine
 * objects made in one test are not seen by the next.
 */
using System;
using System.IO;
using System.Text;
using IniParser;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.PostProcessing;
using UnityTileMap;
using Xunit;

namespace Storybook.Tests
{
    public class LibrariesTests : IDisposable
    {
        /// <summary>
        /// Resetting in the constructor and again in Dispose means each test starts from Host's
        /// reset state and returns to it, even when an assertion throws, because xUnit still
        /// disposes the instance.
        /// </summary>
        public LibrariesTests()
        {
            Host.ResetWorld();
        }

        public void Dispose()
        {
            Host.ResetWorld();
        }

        /// <summary>
        /// Holds two sections with three keys, a blank line between sections and a trailing
        /// newline. Values stay strings, so the music volume is asserted as "0.5" rather than as a
        /// number.
        /// </summary>
        private const string INI = "[Game]\nname = Storybook\nlevel = 3\n\n[Audio]\nmusic = 0.5\n";

        [Fact]
        public void IniParsersReadTextIntoIniDataAndWriteItBack()
        {
#pragma warning disable CS0618
            StringIniParser stringParser = new StringIniParser();
#pragma warning restore CS0618
            var data = stringParser.ParseString(INI);
            Assert.Equal("Storybook", data["Game"]["name"]);
            Assert.Equal("0.5", data["Audio"]["music"]);

            // Changing level from 3 to "4" and reparsing the written text proves the writer emits
            // the edited value rather than the parsed one.
            data["Game"]["level"] = "4";
            var again = stringParser.ParseString(stringParser.WriteString(data));
            Assert.Equal("4", again["Game"]["level"]);

            StreamIniDataParser streamParser = new StreamIniDataParser();
            MemoryStream stream = new MemoryStream();
            // The fourth argument, leaveOpen = true, keeps the MemoryStream usable after the
            // writer is disposed. Disposing flushes the buffered text into it; without leaveOpen
            // the read below would hit a closed stream.
            using (StreamWriter writer = new StreamWriter(stream, Encoding.UTF8, 1024, true))
            {
                streamParser.WriteData(writer, again);
            }
            // Writing leaves the position at the end, so it is rewound or ReadData would see no
            // data.
            stream.Position = 0;
            var read = streamParser.ReadData(new StreamReader(stream));
            Assert.Equal("4", read["Game"]["level"]);
            Assert.Equal("Storybook", read["Game"]["name"]);

            // A line with no '=' inside a section must fail. ThrowsAny also accepts subclasses, so
            // the exact type is pinned by its name.
            Exception error = Assert.ThrowsAny<Exception>(() => stringParser.ParseString("[Game]\nthis line is not a key\n"));
            Assert.Equal("ParsingException", error.GetType().Name);
        }

        [Fact]
        public void Demo2ScriptPaintsATwoByTwoChecker()
        {
            GameObject go = new GameObject("TileMap");
            TileMapBehaviour tileMap = go.AddComponent<TileMapBehaviour>();
            go.AddComponent<Demo2Script>();
            // One frame lets the newly added components run their start-up before the tile colours
            // are read.
            EngineLoop.RunFrame();

            Assert.Equal(2, tileMap.MeshSettings.TilesX);
            // The expected colours follow x + y: an even sum is white and an odd sum is black. For
            // example, (1,0) sums to 1 and is black, and (1,1) sums to 2 and is white.
            Assert.Equal(Color.white, tileMap.GetTileColor(0, 0));
            Assert.Equal(Color.black, tileMap.GetTileColor(1, 0));
            Assert.Equal(Color.black, tileMap.GetTileColor(0, 1));
            Assert.Equal(Color.white, tileMap.GetTileColor(1, 1));
        }

        /// <summary>
        /// Each call gives a fresh command buffer and sheet factory, so commands recorded by the
        /// heat-haze effect cannot satisfy the blur effect's assertions.
        /// </summary>
        private static PostProcessRenderContext Context()
        {
            return new PostProcessRenderContext
            {
                command = new CommandBuffer(),
                propertySheets = new PropertySheetFactory(),
                source = new RenderTargetIdentifier("source"),
                destination = new RenderTargetIdentifier("destination"),
            };
        }

        [Fact]
        public void PostProcessingEffectsSetTheirParametersAndBlitTheirPasses()
        {
            HeatHazeDistortion heatHaze = ScriptableObject.CreateInstance<HeatHazeDistortion>();
            heatHaze.Amplitude.value = 0.01f;
            HeatHazeDistortionEffect heatHazeRenderer = new HeatHazeDistortionEffect();
            heatHazeRenderer.SetSettings(heatHaze);
            heatHazeRenderer.Init();
            PostProcessRenderContext context = Context();
            heatHazeRenderer.Render(context);
            // The sheet is found by the effect's shader. _Frequency is never set here, so the
            // expected 100 is the value the effect itself supplies.
            PropertySheet sheet = context.propertySheets.Get(Shader.Find("Hidden/HeatHazeDistortion"));
            Assert.Equal(0.01f, sheet.properties.GetFloat(Shader.PropertyToID("_Amplitude")));
            Assert.Equal(100.0f, sheet.properties.GetFloat(Shader.PropertyToID("_Frequency")));
            Assert.Contains(context.command.Commands, c => c.StartsWith("BlitFullscreenTriangle") && c.EndsWith("pass 0"));

            BlurEffect blur = ScriptableObject.CreateInstance<BlurEffect>();
            blur.mode.value = BlurEffect.Mode.Vertical;
            blur.radius.value = 2.0f;
            BlurEffectRenderer blurRenderer = new BlurEffectRenderer();
            blurRenderer.SetSettings(blur);
            blurRenderer.Init();
            context = Context();
            blurRenderer.Render(context);
            Assert.Equal(2.0f, context.propertySheets.Get(Shader.Find("Hidden/Blur")).properties.GetFloat(Shader.PropertyToID("_Radius")));
            // In Vertical mode the blur must record pass 1 and no pass 0, so the mode choice is
            // visible in the recorded commands.
            Assert.DoesNotContain(context.command.Commands, c => c.EndsWith("pass 0"));
            Assert.Contains(context.command.Commands, c => c.EndsWith("pass 1"));
        }
    }
}
