namespace Systems.Collision
{
    /// <summary>
    /// The outline algorithm of CollisionGenerator.GetEdges
    /// </summary>
    public enum EdgeDetection
    {
        EdgeFollowing,
        VerticalCast
    }
}
