/// <summary>
/// An internal class that holds no state; its public constructor does nothing.
/// </summary>
internal class EmptyMarker {
    public EmptyMarker() {
    }
}
