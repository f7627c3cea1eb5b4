/*
 * Enums for guide screens. GuideFeature is a [Flags] set, so FreeCamera|Labels equals 3 and prints
 * as "FreeCamera, Labels".
 */
using System;

namespace Guides
{
    public enum GuideContext { ClassPicker, SubjectMenu, Chapter }

    public enum GuideDeckMode { Cards, Tour }

    [Flags]
    public enum GuideFeature
    {
        None = 0,
        FreeCamera = 1,
        Labels = 2,
    }

    public enum GuideKind { Use, Buy }

    public enum GuideStepAction { Interact, Next }
}
