using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    [Collection(InProcessCollection.Name)]
    public class RenderTests
    {
        /// <summary>The quads a pass of this frame handed to the renderer: its buffer as set on its property block.</summary>
        private static RenderSystem.BillboardData[] Uploaded(Func<RenderSystem.RenderPasses, RenderSystem.RenderPass> pass)
        {
            var passes = (RenderSystem.RenderPasses)typeof(RenderSystem).GetField("_pass", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            ComputeBuffer buffer = pass(passes).DataBuffer;
            var data = new RenderSystem.BillboardData[buffer.count];
            buffer.GetData(data);
            return data.Where(d => d.Scale.x != 0 || d.Position.x != 0 || d.IDColor.b != 0).ToArray();
        }

        private static EntityID Id(RenderSystem.BillboardData d) => EntityID.FromColor((Color)d.IDColor);

        [Fact]
        public void EachFrameTheGroundOccupantsWorkersBubblesAndToolMarksReachTheRendererAndAClickPicksABuilding()
        {
            World world = Village.Start();
            Village.Step(200);

            var ground = (RenderSystem.GroundPass)typeof(RenderSystem).GetField("_groundPass", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            var cells = new Vector2[ground.PositionBuffer.count];
            ground.PositionBuffer.GetData(cells);
            Assert.Contains(cells, c => c.x != 0 || c.y != 0);

            // Occupants and the workers' speech bubbles carry their entity ids for picking.
            var combined = Uploaded(p => p.CombinedPass);
            Assert.Contains(combined, d => Id(d).Type == EntityType.FieldOccupant);
            Assert.All(combined.Where(d => Id(d).Type == EntityType.FieldOccupant), d => Assert.True(WorldUtil.GetFieldOccupant(world, Id(d), out _)));
            Assert.Contains(combined, d => Id(d).Type == EntityType.Worker);
            Assert.Equal(world.Workers.Keys.Select(w => w.ID).OrderBy(i => i), Uploaded(p => p.WorkerPass).Select(d => Id(d).ID).OrderBy(i => i));

            // The pick reads the ID camera's picture under the mouse: a click on the storage selects it, empty ground nothing.
            FieldOccupant storage = Village.Occupant(world, new GridPosition(33, 33));
            Village.ClickOn(storage);
            Assert.Equal((EntityID)storage.ID, world.Input.SelectedEntity);
            EngineHost.MousePosition = new Vector3(5f, 5f, 0f);
            Village.Step(3);
            Assert.Equal(EntityID.None, world.Input.HoverEntity);

            // The harvest tool marks the cells under a drag on the plain pass.
            Village.Click("UIRoot/BuildingDisplay/HarvestToolButton");
            GridPosition centre = new GridPosition(world.GridWidth / 2, world.GridHeight / 2);
            EngineHost.MousePosition = Village.ScreenPoint(centre);
            Village.Step(2);
            EngineHost.MouseButton(0, true);
            EngineHost.MousePosition = Village.ScreenPoint(new GridPosition(centre.X + 4, centre.Y + 4));
            Village.Step(3);
            Assert.NotEmpty(Uploaded(p => p.PlainPass));
            EngineHost.MouseButton(0, false);
            Village.Step(2);
        }
    }
}
