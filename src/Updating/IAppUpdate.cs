/*
 * Declares an app-update contract that reports package name, version and update capability, and
 * updates from APK bytes.
 */
using System;

namespace ALTALIX.Updating
{
    public interface IAppUpdate
    {
        String GetPackageName();
        int GetPackageVersion();
        void DoUpdate(byte[] abytApk);
        Boolean UpdateCapable { get; }
    }
}
