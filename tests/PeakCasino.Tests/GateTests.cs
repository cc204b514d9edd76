using PeakCasino.Layout;
using UnityEngine;
using Xunit;

namespace PeakCasino.Tests
{
    public class GateTests
    {
        private static Collider Body(string name, Vector3 position)
        {
            var go = new GameObject(name);
            go.transform.position = position;
            return go.AddComponent<BoxCollider>();
        }

        [Fact]
        public void PassageLetsCollidersInTheZoneIgnoreTheAirportUntilTheyLeave()
        {
            World.Boot();
            GameWorld.LoadScene("Title");
            var map = new GameObject("Map");
            var bl = new GameObject("BL_Airport");
            bl.transform.SetParent(map.transform, false);
            var meshes = new GameObject("Main Meshes");
            meshes.transform.SetParent(bl.transform, false);
            var airport = new GameObject("Airport");
            airport.transform.SetParent(meshes.transform, false);
            var mesh = new Mesh { vertices = new[] { new Vector3(-50, 0, 0), new Vector3(50, 0, 0), new Vector3(0, 0, 200) }, triangles = new[] { 0, 1, 2 } };
            mesh.UploadMeshData(true);
            var airportCollider = airport.AddComponent<MeshCollider>();
            airportCollider.sharedMesh = mesh;

            Assert.True(VanillaGate.Open());
            Collider inside = Body("Inside", new Vector3(-6f, 1f, 122.9f));
            Collider outside = Body("Outside", new Vector3(-6f, 1f, 110f));
            GameWorld.Wait(0.1f);
            Assert.True(Physics.GetIgnoreCollision(inside, airportCollider));
            Assert.False(Physics.GetIgnoreCollision(outside, airportCollider));

            inside.transform.position = new Vector3(-6f, 1f, 130f);
            GameWorld.Wait(0.1f);
            Assert.False(Physics.GetIgnoreCollision(inside, airportCollider));
        }
    }
}
