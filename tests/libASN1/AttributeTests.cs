/*
 * Builds name, key usage and extended key usage attributes from string fields and checks how their
 * flags and bit are parsed. It also checks that bad key usage names or bits throw plain Exceptions
 * with fixed messages, and that a list of key usages sorts by Bit.
 */
using System;
using System.Collections.Generic;
using libASN1;
using Xunit;

namespace Tests.libASN1
{
    public class AttributeTests
    {
        [Fact]
        public void ReadsTheThreeKindsOfDefinition()
        {
            // The flag strings are matched without regard to case: TRUE gives Mandatory true and
            // false gives Displayed false.
            NameAttribute cn = new NameAttribute("2.5.4.3", "CN", "Name", "Max Muster", "TRUE", "false");
            Assert.True(cn.Mandatory);
            Assert.False(cn.Displayed);
            Assert.Equal("Max Muster", cn.DefaultValue);

            KeyUsageAttribute ku = new KeyUsageAttribute("0", "digitalsignature", "Signatur", "true", "true");
            Assert.Equal(0, ku.Bit);
            Assert.True(ku.Selected);

            ExtendedKeyUsageAttribute eku = new ExtendedKeyUsageAttribute("1.3.6.1.5.5.7.3.2", "clientAuth", "Client", "false", "true");
            Assert.IsType<asn1ObjectIdentifier>(eku.asASN1);
            Assert.False(eku.Selected);
        }

        [Fact]
        public void RefusesAnUnknownKeyUsageOrBit()
        {
            // An unknown name gives the first message even with a numeric bit, while a bit that is
            // not a number gives the second.
            Assert.Equal("Invalid Keyusage specified!", Assert.Throws<Exception>(() => new KeyUsageAttribute("1", "signEverything", "", "true", "true")).Message);
            Assert.Equal("Invalid Keyusage specified!", Assert.Throws<Exception>(() => new KeyUsageAttribute("1", "invalid", "", "true", "true")).Message);
            Assert.Equal("Invalid Keyusage bit specified!", Assert.Throws<Exception>(() => new KeyUsageAttribute("x", "keyCertSign", "", "true", "true")).Message);
        }

        [Fact]
        public void SortsKeyUsagesByBit()
        {
            List<KeyUsageAttribute> list = new List<KeyUsageAttribute>
            {
                new KeyUsageAttribute("6", "cRLSign", "", "false", "true"),
                new KeyUsageAttribute("2", "keyEncipherment", "", "false", "true"),
                new KeyUsageAttribute("5", "keyCertSign", "", "false", "true")
            };
            // List.Sort uses the attributes' own ordering, so bits 6, 2, 5 come out as 2, 5, 6.
            list.Sort();
            Assert.Equal(new[] { 2, 5, 6 }, list.ConvertAll(k => k.Bit).ToArray());
        }
    }
}
