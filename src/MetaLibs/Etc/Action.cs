/*
 * Parameterless void callback; ucFindList passes one to the splash form as its cancel action.
 */
using System;

namespace SelveVia.FileMind.MetaLibs.Etc
{
    public delegate void Action();
}
