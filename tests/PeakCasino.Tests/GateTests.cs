/*
 * Checks that the passage at the Airport makes any collider inside its zone ignore collisions with
 * the Airport mesh, and that normal collision returns once the collider has left the zone.
 */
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
            // A named object with only a BoxCollider, placed at the given world position.
            return go.AddComponent<BoxCollider>();
        }

        [Fact]
        public void PassageLetsCollidersInTheZoneIgnoreTheAirportUntilTheyLeave()
        {
            World.Airport();
            Collider airportCollider = GameObject.Find("Map/BL_Airport/Main Meshes/Airport").GetComponent<MeshCollider>();
            Collider inside = Body("Inside", new Vector3(-6f, 1f, 122.9f));
            Collider outside = Body("Outside", new Vector3(-6f, 1f, 110f));
            // Gives the passage a short tick to notice the new colliders before their collision
            // state is read.
            GameWorld.Wait(0.1f);
            Assert.True(Physics.GetIgnoreCollision(inside, airportCollider));
            Assert.False(Physics.GetIgnoreCollision(outside, airportCollider));

            // Moving the collider to z 130 takes it out of the zone; after another tick the ignore
            // flag is cleared.
            inside.transform.position = new Vector3(-6f, 1f, 130f);
            GameWorld.Wait(0.1f);
            Assert.False(Physics.GetIgnoreCollision(inside, airportCollider));
        }
    }
}
