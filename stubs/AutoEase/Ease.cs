// Stand-in for the easing package's Ease curves: Easer functions of t in [0,1] (src's Easer delegate).
public static class Ease
{
    public static readonly Easer Linear = t => t;
    public static readonly Easer QuadInOut = t => t < 0.5f ? 2f * t * t : 1f - 2f * (1f - t) * (1f - t);
    public static readonly Easer CubeIn = t => t * t * t;
    public static readonly Easer CubeOut = t => 1f - (1f - t) * (1f - t) * (1f - t);
    public static readonly Easer CubeInOut = t => t < 0.5f ? 4f * t * t * t : 1f - 4f * (1f - t) * (1f - t) * (1f - t);
}
