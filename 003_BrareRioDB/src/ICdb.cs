using System.Collections.Generic;

namespace BrareRio.DB
{
    /// <summary>
    /// The interface of a CDB: records of raw data stored under a key pair (kwh, kwl).
    /// </summary>
    public unsafe abstract class ICdb
    {
        public abstract int open(string d, CdbLockMode s);

        public abstract bool isOpen();

        public abstract int close();

        public abstract void flush();

        public abstract void remove();

        public abstract int getKeysForKwh(int kwh, HashSet<int> kwls);

        public abstract int @lock(int d, int s);

        public abstract int unlock(int d, int s);

        public abstract int write(int kwh, int kwl, void* arg,
            uint len, CdbReadWriteMode mode);

        public abstract int del(int kwh, int kwl);

        public abstract int del(int kwh);
    }
}
