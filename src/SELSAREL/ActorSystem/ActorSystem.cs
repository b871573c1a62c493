namespace SELSAREL.ActorSystem
{
    /// <summary>
    /// Holds the SELSAREL.ActorSystem namespace, which save/load items import; no actor type of
    /// the project is used from it yet.
    /// </summary>
    internal static class ActorSystemNamespace
    {
    }
}
