// Stands in for two small FluffyUnderware Curvy types the game's scripts name: ICurvyMetadata (a component carrying
// data for a control point) and CurvySplineMoveEventArgs (the argument of a controller's movement events).
using System;

namespace FluffyUnderware.Curvy
{
    public interface ICurvyMetadata
    {
    }

    public class CurvySplineMoveEventArgs : EventArgs
    {
    }
}
