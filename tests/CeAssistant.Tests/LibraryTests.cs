/*
 * Tests the library's public calls one area at a time: tag and barcode readers, clipboard paste,
 * MIFARE and Ultralight memory, low-frequency and UHF tags, module records, menu configuration,
 * screenshots and device facts. Each test sets what the reader sees with kind=value Field lines,
 * or with FieldBarcode for raw bytes, and checks typed keys with Keys. Dispose frees every reader
 * and restores the device type and the symbology switch, so the next test starts from the same
 * state.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using PDA_Common;
using WincePda;
using WincePda.Chinese.barcode;
using WincePda.Chinese.barcode_2D_soft;
using WincePda.Chinese.ISO14443A;
using WincePda.Chinese.ISO15693;
using WincePda.Chinese.LF_125K;
using WincePda.Chinese.RFID_UHF;
using pcSqlite;
using Xunit;
using Module = WincePda.function.Module;

namespace CeAssistant.Tests
{
    /// <summary>The library's public calls on the stand-ins.</summary>
    public class LibraryTests : Device
    {
        /// <summary>
        /// The device type goes back to C5000 before RFID_UHF.FreeMode because, as
        /// UhfInventoryAndEpcWrite shows, FreeMode on a C5050 leaves the UHF module powered.
        /// </summary>
        public override void Dispose()
        {
            RFID_14443A.freeMode();
            RFID_15693.freeMode();
            RFID_LF.freeMode();
            function.pdaDeviceType = function.PDADeviceType.C5000;
            RFID_UHF.FreeMode();
            Barcode_Soft.mode_free();
            CLR_Barcode.FreeModle_1D();
            CLR_Barcode.FreeModle_2D();
            function.isAllEnable = true;
            base.Dispose();
        }

        /// <summary>
        /// Upper-case hex with the dashes removed, e.g. { 0x0A, 0x1B } gives "0A1B".
        /// </summary>
        static string Hex(byte[] data)
        {
            return BitConverter.ToString(data).Replace("-", "");
        }

        static void FieldBarcode(byte[] barcode)
        {
            // Writes the bytes unchanged, so text in GB2312, Windows-1252 or UTF-16 reaches the
            // reader in that encoding; the final byte 10 ends the line as Field does.
            File.WriteAllBytes(FieldFile, Encoding.ASCII.GetBytes("barcode=").Concat(barcode).Concat(new byte[] { 10 }).ToArray());
        }

        [Fact]
        public void TagsAsText()
        {
            // The two-part fdx and hdx lines come back joined without the space, so "900
            // 123456789012" reads as "900123456789012"; for 14443A only the middle field, the UID,
            // is returned.
            Field("lfid=00A1B2C3D4", "hitag=11223344", "fdx=900 123456789012", "em4450=DEADBEEF", "hdx=156 77",
                "14443A=0400 0A0B0C0D 08", "15693=E0040100AABBCCDD", "uhf=3008CD34");
            Assert.Equal("", function.data_125k_ID());   // no module powered, no answer
            RFID_LF.InitModule();
            Assert.Equal("00A1B2C3D4", function.data_125k_ID());
            Assert.Equal("11223344", function.data_125k_Hitag());
            Assert.Equal("900123456789012", function.data_125k_Animal());
            Assert.Equal("DEADBEEF", function.data_125k_EM4405());
            Assert.Equal("15677", function.data_Animal_HDX());
            RFID_14443A.InitModule();
            Assert.Equal("0A0B0C0D", function.data_14443A());
            RFID_15693.InitModule();
            Assert.Equal("E0040100AABBCCDD", function.data_15693());
            RFID_UHF.InitMode();
            Assert.Equal("3008CD34", function.data_uhf6c());

            // With an empty field every reader returns "" rather than its last value.
            Field();
            Assert.Equal("", function.data_125k_ID());
            Assert.Equal("", function.data_125k_Animal());
            Assert.Equal("", function.data_14443A());
            Assert.Equal("", function.data_15693());
            Assert.Equal("", function.data_uhf6c());
        }

        [Fact]
        public void ClipboardPasteWithConfiguredTextAndKeys()
        {
            // Before "(" and After ")" wrap the pasted text, and Tab and Enter are both switched
            // on.
            Config("(", ")", true, true);
            Assert.True(function.clipboard_Write("a\nb"));
            Assert.Equal("(a\r\nb)", Clipboard.GetText());
            // The paste is Ctrl (17) held around V (86), then Tab (9) and Enter (13) because both
            // flags are 1; the \n in the text became \r\n on the clipboard.
            Assert.Equal(new[] { "down 17", "down 86", "up 86", "up 17", "down 9", "up 9", "down 13", "up 13" }, Keys());

            // The NOV variant copies the text without Before and After and presses only key 35
            // (End) afterwards, whatever the Tab and Enter flags say.
            Assert.True(function.clipboard_WriteNOV("x\ny"));
            Assert.Equal("x\r\ny", Clipboard.GetText());
            Assert.Equal(new[] { "down 35", "up 35" }, Keys());

            // A lone NUL or an empty text is refused and types nothing.
            Assert.False(function.clipboard_Write("\0"));
            Assert.False(function.clipboard_Write(""));
            Assert.False(function.clipboard_WriteNOV("\0"));
            Assert.Empty(Keys());
        }

        [Fact]
        public void MifareBlocksWriteVerifyAndRead()
        {
            Field("14443A=0400 5A5B5C5D 08");
            RFID_14443A.InitModule();
            byte[] uid = null;
            // GetID returns the four-byte UID from the middle field of the line.
            Assert.True(RFID_14443A.GetID(ref uid));
            Assert.Equal("5A5B5C5D", Hex(uid));

            byte[] block;
            // M1_GetBlockData turns 32 hex digits into a 16-byte block. After key A opens sector
            // 1, that block is written to block 2 and read back unchanged.
            Assert.True(RFID_14443A.M1_GetBlockData("00112233445566778899AABBCCDDEEFF", out block));
            Assert.True(RFID_14443A.VerifySector(1, "FFFFFFFFFFFF", RFID_14443A.KeyType.TypeA));
            Assert.True(RFID_14443A.M1_WriteData(1, 2, block));
            byte[] read = null;
            Assert.True(RFID_14443A.M1_ReadData(1, 2, ref read));
            Assert.Equal(block, read);

            // A new key in the sector trailer (block 3): the old key fails, key B and the new key A pass.
            RFID_14443A.M1_GetBlockData("A0A1A2A3A4A5FF078069FFFFFFFFFFFF", out block);
            Assert.True(RFID_14443A.M1_WriteData(1, 3, block));
            Assert.False(RFID_14443A.VerifySector(1, "FFFFFFFFFFFF", RFID_14443A.KeyType.TypeA));
            // After the failed key check the sector is no longer authenticated, so reading block 2
            // fails as well.
            Assert.False(RFID_14443A.M1_ReadData(1, 2, ref read));
            // Key B still passes because the last twelve hex digits of the written trailer are all
            // F.
            Assert.True(RFID_14443A.VerifySector(1, "FFFFFFFFFFFF", RFID_14443A.KeyType.TypeB));
            Assert.True(RFID_14443A.VerifySector(1, "A0A1A2A3A4A5", RFID_14443A.KeyType.TypeA));
            // A key that is not valid hex is rejected, and sector 41 and sector -1 are out of
            // range for writes and reads.
            Assert.False(RFID_14443A.VerifySector(1, "XYZ", RFID_14443A.KeyType.TypeA));
            Assert.False(RFID_14443A.M1_WriteData(41, 0, block));
            Assert.False(RFID_14443A.M1_ReadData(-1, 0, ref read));
        }

        [Fact]
        public void MifareLargeSectorsStartAtBlock128()
        {
            // The final 18 makes this an S70 card, as CardTypesAndUltralightPages shows, so it has
            // sectors past 31.
            Field("14443A=0200 01020304 18");
            RFID_14443A.InitModule();
            byte[] block;
            // Sector 33 holds blocks 144-159; block 15 is its trailer.
            RFID_14443A.M1_GetBlockData("B0B1B2B3B4B5FF078069FFFFFFFFFFFF", out block);
            // Sectors 0 to 31 have 4 blocks each and use blocks 0 to 127. From sector 32 on each
            // sector has 16, so sector 32 is 128 to 143 and relative block 15 of sector 33 is
            // block 159.
            Assert.True(RFID_14443A.VerifySector(33, "FFFFFFFFFFFF", RFID_14443A.KeyType.TypeA));
            Assert.True(RFID_14443A.M1_WriteData(33, 15, block));
            Assert.True(RFID_14443A.VerifySector(33, "B0B1B2B3B4B5", RFID_14443A.KeyType.TypeA));
            // Sectors 32 and 34 still open with the default key, so the trailer write changed only
            // sector 33.
            Assert.True(RFID_14443A.VerifySector(32, "FFFFFFFFFFFF", RFID_14443A.KeyType.TypeA));
            Assert.True(RFID_14443A.VerifySector(34, "FFFFFFFFFFFF", RFID_14443A.KeyType.TypeA));
        }

        [Fact]
        public void BlockAndPageTextIsLeftPaddedOrCut()
        {
            byte[] data;
            // Short text is padded on the left to 32 hex digits, so "ABC" becomes 29 zeros
            // followed by ABC.
            Assert.True(RFID_14443A.M1_GetBlockData("ABC", out data));
            Assert.Equal(new string('0', 29) + "ABC", Hex(data));
            // Longer text keeps its last 32 digits and drops the leading FF.
            Assert.True(RFID_14443A.M1_GetBlockData("FF" + new string('1', 32), out data));
            Assert.Equal(new string('1', 32), Hex(data));
            // Non-hex text fails, and the out array is then 4 bytes long.
            Assert.False(RFID_14443A.M1_GetBlockData("ZZ", out data));
            Assert.Equal(4, data.Length);
            // Ultralight pages are 4 bytes, so the text is padded to 8 digits: "12345" becomes
            // "00012345"; null fails.
            Assert.True(RFID_14443A.getUltData("12345", out data));
            Assert.Equal("00012345", Hex(data));
            Assert.False(RFID_14443A.getUltData(null, out data));
        }

        [Fact]
        public void CardTypesAndUltralightPages()
        {
            RFID_14443A.InitModule();
            // Each entry pairs a field line with the tag type GetTagID must report; the middle
            // field is the UID expected back.
            var types = new[] {
                new { Card = "4400 04112233445566 00", Type = RFID_14443A.tagType.Ultra_light },
                new { Card = "4400 04112233445566 20", Type = RFID_14443A.tagType.Mifare_plus },
                new { Card = "0400 0A0B0C0D 08", Type = RFID_14443A.tagType.S50 },
                new { Card = "0200 0A0B0C0D 18", Type = RFID_14443A.tagType.S70 },
                new { Card = "4403 04112233445566 20", Type = RFID_14443A.tagType.Mifare_DESFire },
                new { Card = "0800 0A0B0C0D 20", Type = RFID_14443A.tagType.Mifare_Pro },
                new { Card = "0403 0A0B0C0D 28", Type = RFID_14443A.tagType.Mifare_ProX },
                new { Card = "1234 0A0B0C0D 00", Type = RFID_14443A.tagType.Unknow },
            };
            foreach (var t in types)
            {
                Field("14443A=" + t.Card);
                byte[] uid = null;
                var type = RFID_14443A.tagType.Unknow;
                Assert.True(RFID_14443A.GetTagID(ref uid, ref type));
                Assert.Equal(t.Type, type);
                Assert.Equal(t.Card.Split(' ')[1], Hex(uid));
            }

            Field("14443A=4400 04112233445566 00");
            byte[] page;
            RFID_14443A.getUltData("CAFEBABE", out page);
            // Page 4 accepts the write while page 0 refuses it; reading page 0 returns the first
            // four UID bytes, 04112233.
            Assert.True(RFID_14443A.data_ul_write(4, page));
            Assert.False(RFID_14443A.data_ul_write(0, page));
            byte[] read = null;
            Assert.True(RFID_14443A.readUltData(4, ref read));
            Assert.Equal("CAFEBABE", Hex(read));
            Assert.True(RFID_14443A.readUltData(0, ref read));
            Assert.Equal("04112233", Hex(read));

            int length = 0;
            // The 7-byte Ultralight UID gives length 7, while a 10-byte UID in the field makes the
            // scan fail.
            Assert.True(RFID_14443A.Scan14443A_GetTagID(out read, ref length));
            Assert.Equal(7, length);
            Field("14443A=0400 0A0B0C0D0E0F10111213 08");
            Assert.False(RFID_14443A.Scan14443A_GetTagID(out read, ref length));
            Field();
            // The type starts as S50 to show that a failed read resets it to Unknow.
            var none = RFID_14443A.tagType.S50;
            Assert.False(RFID_14443A.GetTagID(ref read, ref none));
            Assert.Equal(RFID_14443A.tagType.Unknow, none);
        }

        [Fact]
        public void LowFrequencyCardsAndAnimalTags()
        {
            // lfid, hitag and em4450 carry raw hex. fdx carries a country code and a national id,
            // and hdx a country code that may be negative plus an id.
            Field("lfid=00A1B2C3D4", "hitag=11223344", "em4450=DEADBEEF", "fdx=900 123456789012", "hdx=-1 77", "lfversion=V2012.05");
            RFID_LF.InitModule();
            byte[] data = null;
            int length = 0;
            Assert.True(RFID_LF.ReadIDCard(ref data));
            Assert.Equal("00A1B2C3D4", Hex(data));
            // The ID card gives 5 bytes and the HiTag 4, reported through length.
            Assert.True(RFID_LF.Scan125K_ReadIDCard(out data, ref length));
            Assert.Equal(5, length);
            Assert.True(RFID_LF.ReadHiTag(ref data));
            Assert.Equal("11223344", Hex(data));
            Assert.True(RFID_LF.Scan125K_ReadHiTag(out data, ref length));
            Assert.Equal(4, length);
            Assert.True(RFID_LF.ReadEM4405(ref data));
            Assert.Equal("DEADBEEF", Hex(data));
            Assert.True(RFID_LF.ScanReadEM4450UID(out data, ref length));
            Assert.Equal("DEADBEEF", Hex(data));

            var tag = new RFID_LF.animalCard();
            Assert.True(RFID_LF.readAnimalTags_FDX(ref tag));
            Assert.Equal(900, tag.CountryID);
            Assert.Equal(123456789012UL, tag.NationalID);
            // The FDX result is the country code and national id as ASCII digits, 3 + 12 = 15
            // characters.
            Assert.True(RFID_LF.Scan125K_ReadAnimail(out data, ref length));
            Assert.Equal("900123456789012", Encoding.ASCII.GetString(data));
            Assert.Equal(15, length);
            Assert.True(RFID_LF.readAnimalTags_HDX(ref tag));
            Assert.Equal(-1, tag.CountryID);   // a signed 16-bit country code
            // HDX is formatted the same way, so country -1 and id 77 give "-177".
            Assert.True(RFID_LF.ScanReadAnimalTags_HDX(out data, ref length));
            Assert.Equal("-177", Encoding.ASCII.GetString(data));

            // With the field emptied each of these reads fails.
            Field();
            Assert.False(RFID_LF.ReadIDCard(ref data));
            Assert.False(RFID_LF.readAnimalTags_FDX(ref tag));
            Assert.False(RFID_LF.Scan125K_ReadHiTag(out data, ref length));
        }

        [Fact]
        public void HardwareVersionIsThe2012Module()
        {
            // Only the V2012.05 version line gives true; an older version or no line at all gives
            // false.
            Field("lfversion=V2012.05");
            Assert.True(new RFID_LF().Hardware_version());
            Field("lfversion=V2011.10");
            Assert.False(new RFID_LF().Hardware_version());
            Field();
            Assert.False(new RFID_LF().Hardware_version());
        }

        [Fact]
        public void UhfInventoryAndEpcWrite()
        {
            Field("uhf=3008AB12");
            Assert.Equal("", RFID_UHF.ScanUHF());   // not powered
            Assert.True(RFID_UHF.InitMode());
            Assert.Equal("3008AB12", RFID_UHF.ScanUHF());
            byte[] uii = new byte[128];
            // word 2 of the EPC bank is the EPC's first word
            Assert.True(RFID_UHF.WriteEpcDataFree(2, ref uii, RFID_UHF.HexStringToByteArray("11 22")));
            byte[] data;
            int length = 0;
            // Writing "11 22" at word 2 replaces the first two EPC bytes, so 3008AB12 reads as
            // 1122AB12. The out form returns the hex as ASCII, so length counts 8 characters, not
            // 4 bytes.
            Assert.True(RFID_UHF.ScanUHF(out data, ref length));
            Assert.Equal("1122AB12", Encoding.ASCII.GetString(data));
            Assert.Equal(8, length);

            // After FreeMode both scan forms fail, and the out array is null.
            Assert.True(RFID_UHF.FreeMode());
            Assert.Equal("", RFID_UHF.ScanUHF());
            Assert.False(RFID_UHF.ScanUHF(out data, ref length));
            Assert.Null(data);

            function.pdaDeviceType = function.PDADeviceType.C5050;   // a C5050 keeps the module powered
            RFID_UHF.InitMode();
            Assert.True(RFID_UHF.FreeMode());
            // The EPC written earlier still reads back after FreeMode.
            Assert.Equal("1122AB12", RFID_UHF.ScanUHF());
        }

        [Fact]
        public void HexConversions()
        {
            // Parsing accepts spaces and lower case, and formatting puts a space after every byte,
            // the last one included. An odd digit count throws ArgumentOutOfRangeException and a
            // non-hex digit throws FormatException.
            Assert.Equal(new byte[] { 0x0A, 0x1B }, RFID_UHF.HexStringToByteArray("0A 1b"));
            Assert.Equal("0A 1B ", RFID_UHF.ByteArrayToHexString(new byte[] { 0x0A, 0x1B }));
            Assert.Throws<ArgumentOutOfRangeException>(() => RFID_UHF.HexStringToByteArray("0A1"));
            Assert.Throws<FormatException>(() => RFID_UHF.HexStringToByteArray("0G"));
        }

        [Fact]
        public void SoftDecodedBarcodesInTheirEncodings()
        {
            // The argument to scan picks the text encoding, as each FieldBarcode call shows: 0 and
            // 9 read UTF-8, 1 Windows-1252, 2 GB2312 and 3 UTF-16.
            Barcode_Soft.mode_init();
            CommonClass.SetBarcodeType();
            FieldBarcode(Encoding.UTF8.GetBytes("条码A"));
            Assert.Equal("条码A", Barcode_Soft.scan(0));
            Assert.Equal("条码A", Barcode_Soft.scan(9));
            FieldBarcode(Encoding.GetEncoding("GB2312").GetBytes("条码B"));
            Assert.Equal("条码B", Barcode_Soft.scan(2));
            FieldBarcode(Encoding.GetEncoding("Windows-1252").GetBytes("café"));
            Assert.Equal("café", Barcode_Soft.scan(1));
            FieldBarcode(Encoding.Unicode.GetBytes("码C"));
            Assert.Equal("码C", Barcode_Soft.scan(3));

            Field("barcode=Ab1");
            byte[] data;
            int length = 0;
            Assert.True(Barcode_Soft.ScanBarcode_2D_soft(out data, ref length));
            Assert.Equal("Ab1", Encoding.ASCII.GetString(data, 0, length));   // a read with no zero byte in it

            function.isAllEnable = false;   // every symbology off: nothing decodes
            CommonClass.SetBarcodeType();
            Assert.Equal("", Barcode_Soft.scan(0));
            // After mode_free the read fails even with every symbology switched back on.
            Barcode_Soft.mode_free();
            function.isAllEnable = true;
            CommonClass.SetBarcodeType();
            Assert.False(Barcode_Soft.ScanBarcode_2D_soft(out data, ref length));
        }

        [Fact]
        public void EngineBarcodes()
        {
            Field("barcode=Ab1");
            // The 1D engine returns "" until InitModle_1D and fails again after FreeModle_1D;
            // length is the 3 characters of Ab1.
            Assert.Equal("", CLR_Barcode.Scan_1D());
            CLR_Barcode.InitModle_1D();
            Assert.Equal("Ab1", CLR_Barcode.Scan_1D());
            byte[] data;
            int length = 0;
            Assert.True(CLR_Barcode.ScanBarcode_1D(out data, ref length));
            Assert.Equal(3, length);
            CLR_Barcode.FreeModle_1D();
            Assert.False(CLR_Barcode.ScanBarcode_1D(out data, ref length));

            CLR_Barcode.InitModle_2D();
            FieldBarcode(Encoding.GetEncoding("GB2312").GetBytes("条码"));
            Assert.Equal("条码", CLR_Barcode.Scan_2D(2));
            // CLR_Barcode.barcode keeps the text of the last 2D read.
            Assert.Equal("条码", CLR_Barcode.barcode);
            // A barcode of one zero byte counts as no read, and an empty field gives "".
            FieldBarcode(new byte[] { 0 });
            Assert.False(CLR_Barcode.ScanBarcode_2D(out data, ref length));
            Field();
            Assert.Equal("", CLR_Barcode.Scan_2D(0));
        }

        [Fact]
        public void ModuleRecordsAndLog()
        {
            string path = Path.Combine(ExeDir, "OpenModule.txt");
            // Each WriteOpenModule appends a [CE]name line ending in \r\n.
            myFile.WriteOpenModule(Module.Barcode_1D);
            myFile.WriteOpenModule(Module.RFID_LF);
            Assert.Equal("[CE]Barcode_1D\r\n[CE]RFID_LF\r\n", OpenModules());   // one record a line
            Assert.False(myFile.ReadOpenModule(Module.Barcode_1D));   // only AppCenter's records count
            myFile.DeleteOpenModule(Module.Barcode_1D);
            Assert.Equal("[CE]RFID_LF\r\n", OpenModules());
            // A record counts for ReadOpenModule only with the AppCenter prefix, as in
            // AppCenter[CE]RFID_UHF; the other line is kept as it is.
            File.WriteAllText(path, "second line\r\nAppCenter[CE]RFID_UHF");
            Assert.True(myFile.ReadOpenModule(Module.RFID_UHF));
            Assert.False(myFile.ReadOpenModule(Module.RFID_LF));

            // Deleting a module with no record still rewrites the file and adds \r\n after the
            // last line. Deleting RFID_UHF also removes its AppCenter record.
            myFile.DeleteOpenModule(Module.RFID_LF);
            Assert.Equal("second line\r\nAppCenter[CE]RFID_UHF\r\n", OpenModules());
            myFile.DeleteOpenModule(Module.RFID_UHF);
            Assert.Equal("second line\r\n", OpenModules());

            File.WriteAllText(path, "AppCenter:Barcode_2D\r\n");
            myFile.WriteOpenModule(Module.RFID_LF);
            // ALL removes the [CE] lines but leaves the AppCenter:Barcode_2D line, which has
            // another form.
            myFile.DeleteOpenModule(Module.ALL);
            Assert.Equal("AppCenter:Barcode_2D\r\n", OpenModules());

            string log = Path.Combine(ExeDir, "ce_log.txt");
            File.Delete(log);
            // Each log call appends one line: date, time, two spaces, then the text.
            myFile.WriterPdaLog("first");
            myFile.WriterPdaLog("second");
            string[] lines = File.ReadAllLines(log);
            Assert.Equal(2, lines.Length);
            Assert.Matches(@"^\d{4}-\d\d-\d\d \d\d:\d\d:\d\d  second$", lines[1]);
        }

        [Fact]
        public void ModuleSlots()
        {
            // The second argument names the slot: 1 sets list_CE[0], 2 sets list_CE[1], and 3
            // changes nothing, so the list keeps two entries.
            function.UpdateEnableModule(Module.Barcode_2D_S, 1);
            function.UpdateEnableModule(Module.RFID_14443B, 2);
            function.UpdateEnableModule(Module.RFID_UHF, 3);
            Assert.Equal(new[] { Module.Barcode_2D_S, Module.RFID_14443B }, function.list_CE);
            Assert.True(function.SelectModuleIsEnable(1));
            Assert.True(function.SelectModuleIsEnable(2));
            Assert.False(function.SelectModuleIsEnable(3));
            // RFID_LF in the barcode slot and Unknown in the RFID slot both count as not enabled.
            function.UpdateEnableModule(Module.RFID_LF, 1);
            function.UpdateEnableModule(Module.Unknown, 2);
            Assert.False(function.SelectModuleIsEnable(1));
            Assert.False(function.SelectModuleIsEnable(2));

            Field("14443A=0400 0A0B0C0D 08", "15693=E0040100AABBCCDD");
            // Opening 15693 after 14443A leaves only 15693 answering, so the 14443A read fails.
            function.init_RFID_module_ON(Module.RFID_14443A);
            function.init_RFID_module_ON(Module.RFID_15693);   // a second RFID module takes the first one's place
            byte[] data;
            int length = 0;
            Assert.False(RFID_14443A.Scan14443A_GetTagID(out data, ref length));
            Assert.True(RFID_15693.Scan15693_ScanSingleTag(out data, ref length));
        }

        [Fact]
        public void MenuConfigLookupCreateAndAdd()
        {
            // The three configuration paths are saved and the two fallback paths pointed into a
            // fresh temp folder; finally puts them back.
            string dir = Path.Combine(Path.GetTempPath(), "ce_menu_" + Guid.NewGuid().ToString("N"));
            string exeConfig = clsXMl.fileNameEN, appCenter = clsXMl.fileNameEN_old_en, test = clsXMl.fileNameEN_old;
            Directory.CreateDirectory(Path.Combine(dir, "AppCenter"));
            Directory.CreateDirectory(Path.Combine(dir, "测试程序"));
            clsXMl.fileNameEN_old_en = dir + @"\AppCenter\Config_CN.xml";
            clsXMl.fileNameEN_old = dir + @"\测试程序\Config_CN.xml";
            File.WriteAllText(clsXMl.fileNameEN_old_en, "<Root><pda>AppCenter</pda></Root>");
            File.WriteAllText(clsXMl.fileNameEN_old, "<Root><pda>test</pda></Root>");
            try
            {
                // GetRootNode tries the file beside the exe, then the AppCenter file, then the
                // 测试程序 file, and takes the first one that exists. Deleting each file in turn shows
                // that order.
                Assert.Equal("C5000", clsXMl.GetRootNode()["pda"].InnerText);   // the exe's folder first
                File.Delete(exeConfig);
                Assert.Equal("AppCenter", clsXMl.GetRootNode()["pda"].InnerText);
                File.Delete(clsXMl.fileNameEN_old_en);
                Assert.Equal("test", clsXMl.GetRootNode()["pda"].InnerText);

                // With only the 测试程序 file left, both calls work on that file: the pda value is
                // replaced, and each AddXmlNode appends an Item with path and imageIndex.
                clsXMl.CreateXmlConfigFile("C5050");
                clsXMl.AddXmlNode("Scan", @"\Program Files\scan.exe", 3);
                clsXMl.AddXmlNode("Gps", "gps.exe", 4);
                var doc = new System.Xml.XmlDocument();
                doc.Load(clsXMl.fileNameEN_old);
                Assert.Equal("C5050", doc.DocumentElement["pda"].InnerText);
                var items = doc.DocumentElement.SelectNodes("Item");
                Assert.Equal(2, items.Count);
                Assert.Equal(@"\Program Files\scan.exe", items[0]["path"].InnerText);
                Assert.Equal("4", items[1]["imageIndex"].InnerText);
                // Before is not in this file, so GetXMLData gives "".
                Assert.Equal("", CommonClass.GetXMLData("Before"));

                File.Delete(clsXMl.fileNameEN_old);
                clsXMl.fileName = string.Empty;   // as at a start with no config file anywhere
                // With clsXMl.fileName empty and no config file, AddXmlNode writes the item into
                // the exe's own config file.
                clsXMl.AddXmlNode("Scan", "scan.exe", 3);
                doc.Load(exeConfig);
                Assert.Equal("scan.exe", doc.DocumentElement["Item"]["path"].InnerText);
            }
            finally
            {
                clsXMl.fileNameEN_old_en = appCenter;
                clsXMl.fileNameEN_old = test;
                // The exe config is rewritten and GetRootNode called again so later tests read it.
                Config("", "", false, false);
                clsXMl.GetRootNode();
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void ScreenshotIsABitmapOfTheScreen()
        {
            string dir = Path.Combine(Path.GetTempPath(), "ce_shots_" + Guid.NewGuid().ToString("N"));
            // getPicName numbers the day's names from _1 and moves to _2 once the first file
            // exists.
            BitmapHelper.imagePath = dir;
            BitmapHelper.creatPath();
            Assert.True(Directory.Exists(dir));
            string first = BitmapHelper.getPicName();
            // Backslashes in the name are turned into / to match the Path.Combine result.
            Assert.Equal(Path.Combine(dir, "Pic" + DateTime.Now.ToString("yyyyMMdd") + "_1.jpg"), first.Replace('\\', '/'));
            BitmapHelper.SaveScreenToFile(first);
            string second = BitmapHelper.getPicName();
            Assert.EndsWith("_2.jpg", second);

            // The .jpg file holds a BMP: the BM mark, the file size, pixel offset 54, a 40-byte
            // info header, the screen width and height, and 24 bits a pixel. The size is 54 +
            // width × height × 3, so 240 by 320 gives 230454 bytes.
            byte[] bmp = File.ReadAllBytes(first);
            var screen = Screen.PrimaryScreen.Bounds;
            Assert.Equal("BM", Encoding.ASCII.GetString(bmp, 0, 2));
            Assert.Equal(bmp.Length, BitConverter.ToInt32(bmp, 2));
            Assert.Equal(54, BitConverter.ToInt32(bmp, 10));
            Assert.Equal(40, BitConverter.ToInt32(bmp, 14));
            Assert.Equal(screen.Width, BitConverter.ToInt32(bmp, 18));
            Assert.Equal(screen.Height, BitConverter.ToInt32(bmp, 22));
            Assert.Equal(24, BitConverter.ToInt16(bmp, 28));
            Assert.Equal(54 + screen.Width * screen.Height * 3, bmp.Length);
            Directory.Delete(dir, true);
        }

        [Fact]
        public void DeviceFacts()
        {
            // C3, C2, C55 and C5 map to their models and the unknown X9 falls back to C5000; C55
            // gives C5050 though it also starts with C5.
            var types = new[] { "C3", "C2", "C55", "C5", "X9" };
            var expected = new[] { function.PDADeviceType.C3000, function.PDADeviceType.C2000, function.PDADeviceType.C5050,
                function.PDADeviceType.C5000, function.PDADeviceType.C5000 };
            for (int i = 0; i < types.Length; i++)
            {
                Registry(@"ControlPanel\SystemVersion", "ProductType", types[i]);
                Assert.Equal(expected[i], function.GetPDAType());
            }
            // GetPDAType also sets ChangeControls_Size.PdaDeviceType.
            Registry(@"ControlPanel\SystemVersion", "ProductType", "C5");
            function.GetPDAType();
            Assert.Equal(ChangeControls_Size.PDADeviceType.C5000, ChangeControls_Size.PdaDeviceType);

            // LCID 1033, English (US), makes isEnglish true; 2052, Chinese (PRC), does not.
            Registry("nls", "DefaultLCID", 2052);
            Assert.False(function.isEnglish());
            Registry("nls", "DefaultLCID", 1033);
            Assert.True(function.isEnglish());

            Assert.Equal(Screen.PrimaryScreen.Bounds.Width, function.getScreenWidth());
            Assert.Equal(Screen.PrimaryScreen.Bounds.Height, function.getScreenHeight());

            // Index -20 selects the extended style. NotShowInTaskbar adds 0x04000000 and keeps the
            // 0x8 set first.
            function.SetWindowLong(IntPtr.Zero, -20, 0x8);
            function.NotShowInTaskbar(IntPtr.Zero);
            Assert.Equal(0x04000008u, function.GetWindowLong(IntPtr.Zero, -20));

            string zone = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Internet Settings\Zones\3";
            Microsoft.Win32.Registry.LocalMachine.CreateSubKey(zone).Close();
            // setValue writes 1 or 0 as value 1407 of zone 3 and returns false for 2.
            Assert.True(function.setValue(1));
            Assert.Equal(1, Microsoft.Win32.Registry.LocalMachine.OpenSubKey(zone).GetValue("1407"));
            Assert.True(function.setValue(0));
            Assert.Equal(0, Microsoft.Win32.Registry.LocalMachine.OpenSubKey(zone).GetValue("1407"));
            Assert.False(function.setValue(2));
        }
    }
}
