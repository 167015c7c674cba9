using System;
using System.Security.Cryptography;

namespace ZalsaLix
{
    /// <summary>
    /// Enum type for defining hasing algorithm used in hash generation
    /// </summary>
    public enum HashAlgoType
    {
        /// <summary>
        /// Values continue after SymmetricAlgoType's 1 to 4, so no number is shared; an unset field
        /// is 0, which names no member.
        /// </summary>
        MD5 = 5,
        SHA_1 = 6,
        SHA_256 = 7,
        SHA_384 = 8,
        SHA_512 = 9
    }

    /// <summary>
    /// Enum type for defining symentric algorithm used to encrypt data
    /// </summary>
    public enum SymmetricAlgoType
    {
        RC2 = 1,
        DES = 2,
        TripleDES = 3,
        Rijndael = 4,
        AES = 10,
        RC2_Algo = RC2,
        DES_Algo = DES,
        Triple_DES_Algo = TripleDES,
        X3DES = TripleDES,
        Rijndael_Algo = Rijndael,
        RIJNDAEL = Rijndael
    }
}
