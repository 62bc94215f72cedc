using System.Security.Cryptography;
using ObsaNex.MasterConnection.MasterConnectors;
using Xunit;

namespace Master.Tests;

public class PasswordEncryptionTests
{
    [Fact]
    public void StoredPassword_ReadsBack_AndDataOfAnotherKeyReadsEmpty()
    {
        Assert.Equal("pa55 wörd", MasterPasswordEncryption.DecryptPassword(MasterPasswordEncryption.EncryptPassword("pa55 wörd")));

        using var otherKey = Aes.Create();
        byte[] foreign = otherKey.EncryptCbc("pa55 wörd"u8, new byte[16]);
        Assert.Equal("", MasterPasswordEncryption.DecryptPassword(foreign));
    }
}
