/*
 * Defines a contract for listing, testing and opening entries inside a container file;
 * SupportedKinds is a flags value, so Iso | Udf yields 3.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.VisualBasic.FileIO;


namespace ObbeNor
{
    [Flags]
    public enum ContainerKinds
    {
        None = 0,
        Iso = 1,
        Udf = 2,
    }

    public interface IContainerReader
    {
        ContainerKinds SupportedKinds { get; }

        IEnumerable<string> EnumeratePaths(string containerPath);

        bool ContainsFile(string containerPath, Func<string, bool> predicate);

        Stream OpenRead(string containerPath, string innerPath);
    }
}
