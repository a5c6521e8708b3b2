/*
 * Flags where ModelView, value 3, is Model and View combined.
 */
using System;

[Flags]
public enum SyncType
{
    None,
    Model,
    View,
    ModelView
}
