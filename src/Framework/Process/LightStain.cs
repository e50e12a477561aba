/*
 * An empty Surface subclass. It restates Serializable because that attribute is not inherited.
 */
using System;
using System.Diagnostics;
using HalconDotNet;
using System.ComponentModel.Composition;

namespace FennoTor.Halcon.Framework.Process
{ 
    [Serializable]
    public class LightStain : Surface
    {
    }
}
