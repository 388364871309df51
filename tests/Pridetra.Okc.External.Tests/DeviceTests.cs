/*
 * Exercises the device side of GMP3Protocol: registering and pairing terminals, listing them by
 * status, the monitor and per-terminal status callbacks, serial interface registration, error
 * text, and the identity and bank queries. Registrations outlast a test, so each test works on its
 * own terminal numbers. Register.Paired runs addDevice and startService before it builds the
 * instance, which is why those terminals count as paired from the start. Every call returns an
 * ARStatus that the asserts compare directly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Pridetra.Okc.External;
using Xunit;

namespace Pridetra.Okc.External.Tests
{
    public class DeviceTests
    {
        [Fact]
        public void DevicesAreRegisteredPairedListedAndReportTheirStatus()
        {
            var changed = new List<TerminalStatus>();
            var monitored = new List<TerminalStatus>();
            var otherChanged = new List<TerminalStatus>();
            GMP3Protocol register = Register.Paired("DEV1");
            // insertDevice is called on DEV1's instance but registers another terminal; the
            // service is already running, so DEV2 is paired at once, as the static isDevicePaired
            // shows.
            Assert.Equal(ARStatus.Success, register.insertDevice("DEV2"));
            Assert.True(register.isDeviceRegistered("DEV2"));
            Assert.True(GMP3Protocol.isDevicePaired("DEV2"));
            Assert.Equal(ARStatus.Success, register.waitForDevicePaired(1));
            Assert.Equal(DeviceStatus.Paired, register.getDeviceStatus());

            var list = new List<string>();
            // Contains rather than an exact list, because terminals paired by other tests in the
            // same process may also be listed.
            Assert.Equal(ARStatus.Success, register.getDeviceList(DeviceStatus.Paired, list));
            Assert.Contains("DEV1", list);
            Assert.Contains("DEV2", list);
            // A status number the driver does not accept is refused as an invalid parameter
            // instead of giving an empty list.
            Assert.Equal(ARStatus.AR_ERROR_SYSTEM_INVALID_PARA, register.getDeviceList((DeviceStatus)6, list));

            // No second callback is passed. The first one has already received DEV2's state when
            // monitorDevices returns, so the check can follow straight after the call; terminal
            // numbers come back zero padded, hence Register.Text.
            Assert.Equal(ARStatus.Success, GMP3Protocol.monitorDevices(s => monitored.Add(s), null));
            Assert.Contains(monitored, s => Register.Text(s.terminalNo) == "DEV2" && s.status == DeviceStatus.Paired);

            // The stand-in sends the state in the status word's top byte; the wrapper shifts it down.
            // Each terminal's handler keeps its events after another terminal registers its own.
            Assert.Equal(ARStatus.Success, register.setDeviceStatusChangedCb(s => changed.Add(s)));
            Assert.Equal(ARStatus.Success, new GMP3Protocol("DEV2").setDeviceStatusChangedCb(s => otherChanged.Add(s)));
            // The delegates handed to the driver are only referenced through the wrapper, so a
            // forced collection and finalizer run here would break the callbacks below if the
            // wrapper did not keep them alive.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            // Removing DEV1 must raise exactly one event on DEV1's handler, since Single throws on
            // none or several, and none on DEV2's.
            Assert.Equal(ARStatus.Success, register.removeDevice("DEV1"));
            Assert.Equal("DEV1", Register.Text(changed.Single().terminalNo));
            Assert.Empty(otherChanged);
            Assert.Equal(DeviceStatus.NotRegistered, changed.Single().status);
            // Once removed, the registration, pairing and status queries all agree that DEV1 is
            // gone.
            Assert.False(register.isDeviceRegistered("DEV1"));
            Assert.False(register.isDevicePaired());
            Assert.Equal(DeviceStatus.NotRegistered, register.getDeviceStatus());
        }

        [Fact]
        public void AddSerialPortsStopsAtTheFirstRefusedInterface()
        {
            GMP3Protocol register = new GMP3Protocol("SER1");
            Assert.Equal(ARStatus.Success, GMP3Protocol.addSerialPort("/dev/ttyS1"));
            // addSerialPorts works in list order and returns at ttyS1, already added. ttyS2 has
            // been added by then and ttyS3 has not, which the two insertSerialInterface calls
            // below prove.
            Assert.Equal(ARStatus.AR_ERROR_SERIAL_INTERFACE_ALREADY_ADDED,
                GMP3Protocol.addSerialPorts(new List<string> { "/dev/ttyS2", "/dev/ttyS1", "/dev/ttyS3" }));
            Assert.Equal(ARStatus.AR_ERROR_SERIAL_INTERFACE_ALREADY_ADDED, register.insertSerialInterface("/dev/ttyS2"));
            Assert.Equal(ARStatus.Success, register.insertSerialInterface("/dev/ttyS3"));
        }

        [Fact]
        public void AnUnknownTerminalIsNeitherPairedNorServed()
        {
            GMP3Protocol register = new GMP3Protocol("NOSUCH1");
            string model = "unchanged";
            // A terminal that was never added times out on pairing and is not found by queries.
            Assert.Equal(ARStatus.AR_ERROR_DEVICE_NOT_PAIRED, register.waitForDevicePaired(1));
            Assert.Equal(ARStatus.AR_ERROR_TERMINAL_NOT_FOUND, register.getOKCModel(ref model));
            // The sentinel shows that a failed query leaves the ref argument as it was.
            Assert.Equal("unchanged", model);
        }

        [Fact]
        public void ErrorsAreDescribedAndTheLastOneIsKept()
        {
            GMP3Protocol register = Register.Paired("ERR1");
            double rate = 0;
            // ERR1 is only paired, so VAT slot 3 has no rate and the lookup fails, which sets the
            // last error.
            Assert.Equal(ARStatus.AR_ERROR_VAT_NOT_DEFINED, register.getVATRate(VatID.ID3, ref rate));
            Assert.Equal("VAT not defined", register.getLastError());
            Assert.Equal(register.getLastError(), register.strerror(ARStatus.AR_ERROR_VAT_NOT_DEFINED));
            // strerror also maps Success to text, which is how Program's Step helper prints every
            // result.
            Assert.Equal("Success", register.strerror(ARStatus.Success));
        }

        [Fact]
        public void IdentityAndBanksAreRead()
        {
            GMP3Protocol register = Register.Paired("ID1");
            string model = null, software = null, external = null, easy = null, net = null;
            Assert.Equal(ARStatus.Success, register.getOKCModel(ref model));
            Assert.Equal(ARStatus.Success, register.getOkcSoftwareVersion(ref software));
            Assert.Equal(ARStatus.Success, register.getLibAppExternalVersion(ref external));
            Assert.Equal(ARStatus.Success, register.getLibAppExternalEasyVersion(ref easy));
            Assert.Equal(ARStatus.Success, register.getNETLibVersion(ref net));
            // Each of the five strings starts as null, so a call that reports Success but writes
            // nothing fails here.
            Assert.All(new[] { model, software, external, easy, net }, s => Assert.False(string.IsNullOrEmpty(s)));

            var banks = new List<OperatorIdBankPair>();
            Assert.Equal(ARStatus.Success, register.getBankList(banks));
            // Single demands exactly one bank with this operator id in the list getBankList
            // filled.
            OperatorIdBankPair akbank = banks.Single(b => b.id == (int)BankOperatorId.AKBANK);
            Assert.Equal(akbank.name, register.getBankName(akbank.id));
            // An unknown bank id gives an empty name rather than an error status.
            Assert.Equal("", register.getBankName(9999));
        }
    }
}
