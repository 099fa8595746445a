namespace GamingOptimizer.Tests;

/// <summary>The tests share one display, the registry and the stand-ins' state: one at a time.</summary>
[CollectionDefinition("Desktop", DisableParallelization = true)]
public class Desktop { }
