using System;

namespace Libs.Services.Net.Shadow
{
    // marks a class of the shared (client and server) shadow model
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class SYS_ClassAttribute : Attribute
    {
    }
}
