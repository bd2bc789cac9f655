using Data.Json;
using Data.User;
using UnityEngine;
using Xunit;

namespace Teldelix.Tests
{
    public class UserEntityTests
    {
        [Fact]
        public void AreaRevenueAndCollisionOutlines()
        {
            UserObstacle obstacle = JsonUtility.FromJson<UserObstacle>("{\"rate\":2,\"includeInRevenue\":true,\"dimensions\":[10,20]}");
            UserProfile.currentUser.userPrefs.collisionBuffer = 1f;

            Assert.Equal(200f, obstacle.GetArea(), 3);
            Assert.Equal(400m, obstacle.GetRevenue());
            obstacle.chargeForBuffer = true;
            Assert.Equal(2m * 12 * 22, obstacle.GetRevenue());

            // An inset moves each corner inwards along its bisector
            Vector2 insetCorner = obstacle.GetLocalCollisionVertices(1f)[0];
            Assert.Equal(-5f + 1f / Mathf.Sqrt(2f), insetCorner.x, 3);
            Assert.Equal(-10f + 1f / Mathf.Sqrt(2f), insetCorner.y, 3);

            // A negative inset offsets the outline outwards (ClipperLib, squared corners)
            Vector2[] grown = obstacle.GetLocalCollisionVertices(-1f);
            Assert.Equal(8, grown.Length);
            Assert.All(grown, v => Assert.True(Mathf.Abs(v.x) <= 6.001f && Mathf.Abs(v.y) <= 11.001f));
            Assert.Contains(grown, v => Mathf.Approximately(v.x, -6f));
            Assert.Contains(grown, v => Mathf.Approximately(v.y, 11f));
        }
    }
}
