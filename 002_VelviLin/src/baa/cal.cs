/*
 * Serves a fixed set of strings by decoding slices of one shared UTF-8 byte array on demand and
 * caching each result in a parallel string array. Each public accessor owns one cache slot and one
 * (offset, count) slice. It returns the cached string when the slot is non-null; otherwise it
 * calls hpd, which decodes the slice, stores the result in the slot and returns it. Both static
 * arrays must be assigned before the first accessor runs. The accessors use slots 0 through 354 in
 * declaration order, and their byte slices sit back to back from offset 0 up to offset 4352.
 */
namespace baa {
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
    internal partial class cal {
        /// <summary>
        /// Source bytes for every decoded string, read as UTF-8. It must be non-null and at least
        /// as long as the furthest slice read: DV reads up to offset 4337 + 15 = 4352, so reaching
        /// DV needs at least 4352 bytes. A shorter array makes GetString throw
        /// ArgumentOutOfRangeException for any slice that runs past its end.
        /// </summary>
        internal static System.Byte[] hpb;
        /// <summary>
        /// Cache holding one decoded string per accessor, indexed by slot number; a null entry
        /// means the slot has not been decoded yet. It must be non-null and hold at least 355
        /// entries, because the highest slot used is 354 by DV. Nothing here resets entries, so a
        /// slot decoded once stays as it is for the life of the process.
        /// </summary>
        internal static System.String[] hpc;
        /// <summary>
        /// Decodes count bytes of hpb starting at offset, stores the string in hpc[index] and
        /// returns it, so later calls for the same slot skip decoding. Callers pass the same number
        /// as index and as their own cache slot. Without that match, a slot would keep reading as
        /// null and be decoded again on every call. If two threads reach the same empty slot
        /// together, each decodes and writes; the later write wins, and both get strings with the
        /// same characters.
        /// </summary>
        private static System.String hpd(System.Int32 index, System.Int32 offset, System.Int32 count) {
            // count is a byte count, not a character count, so a slice holding multi-byte UTF-8
            // sequences yields fewer characters than count. Encoding.UTF8 replaces invalid byte
            // sequences with U+FFFD rather than throwing. A count of 0 yields an empty string.
            System.String value = System.Text.Encoding.UTF8.GetString(hpb, offset, count);
            // The slot is written before the return, so the cache is filled even when the caller
            // discards the result. If index is outside hpc, this line throws
            // IndexOutOfRangeException, but only after the decode has already run.
            hpc[index] = value;
            return value;
        }
        /// <summary>
        /// The first slice covers bytes 0 through 30 (31 bytes). The ?? operator calls hpd only
        /// while hpc[0] is null; every later call returns the cached string without touching hpb.
        /// </summary>
        public static System.String A() {
            return hpc[0] ?? hpd(0, 0, 31);
        }
        /// <summary>
        /// Starts at byte 31, exactly where A's 31-byte slice ends (0 + 31), and takes 22 bytes,
        /// ending just before offset 53.
        /// </summary>
        public static System.String a() {
            return hpc[1] ?? hpd(1, 31, 22);
        }
        /// <summary>
        /// Offset 53 = 31 + 22, continuing directly after a's slice. Its 12 bytes cover 53 through
        /// 64, which leaves 65 as the next start.
        /// </summary>
        public static System.String B() {
            return hpc[2] ?? hpd(2, 53, 12);
        }
        /// <summary>
        /// Reads 11 bytes from 65, ending at 75, so C starts at 76.
        /// </summary>
        public static System.String b() {
            return hpc[3] ?? hpd(3, 65, 11);
        }
        /// <summary>
        /// A one-byte slice, at offset 76. That byte decodes to one character if it is below 0x80;
        /// a lone byte of 0x80 or above is not valid UTF-8 and becomes U+FFFD.
        /// </summary>
        public static System.String C() {
            return hpc[4] ?? hpd(4, 76, 1);
        }
        /// <summary>
        /// Another single-byte slice, at 77 = 76 + 1, with the same one-character outcome as C.
        /// </summary>
        public static System.String c() {
            return hpc[5] ?? hpd(5, 77, 1);
        }
        /// <summary>
        /// Single byte at 78. The three one-byte slices C, c and D occupy offsets 76, 77 and 78.
        /// </summary>
        public static System.String D() {
            return hpc[6] ?? hpd(6, 78, 1);
        }
        /// <summary>
        /// Offset 79 follows D's single byte at 78. Its 33 bytes run through offset 111, so E
        /// starts at 112.
        /// </summary>
        public static System.String d() {
            return hpc[7] ?? hpd(7, 79, 33);
        }
        public static System.String E() {
            return hpc[8] ?? hpd(8, 112, 7);
        }
        public static System.String e() {
            return hpc[9] ?? hpd(9, 119, 2);
        }
        public static System.String F() {
            return hpc[10] ?? hpd(10, 121, 6);
        }
        public static System.String f() {
            return hpc[11] ?? hpd(11, 127, 2);
        }
        public static System.String G() {
            return hpc[12] ?? hpd(12, 129, 13);
        }
        public static System.String g() {
            return hpc[13] ?? hpd(13, 142, 7);
        }
        public static System.String H() {
            return hpc[14] ?? hpd(14, 149, 13);
        }
        public static System.String h() {
            return hpc[15] ?? hpd(15, 162, 37);
        }
        public static System.String I() {
            // One of the longer slices: 49 bytes from 199 through 247, giving i's start of 248.
            return hpc[16] ?? hpd(16, 199, 49);
        }
        public static System.String i() {
            return hpc[17] ?? hpd(17, 248, 6);
        }
        public static System.String J() {
            // Offset 254 = 248 + 6, directly after i's six-byte slice; it reads 9 bytes, ending at
            // 262.
            return hpc[18] ?? hpd(18, 254, 9);
        }
        public static System.String j() {
            return hpc[19] ?? hpd(19, 263, 9);
        }
        public static System.String K() {
            return hpc[20] ?? hpd(20, 272, 4);
        }
        public static System.String k() {
            return hpc[21] ?? hpd(21, 276, 7);
        }
        public static System.String L() {
            return hpc[22] ?? hpd(22, 283, 18);
        }
        public static System.String l() {
            return hpc[23] ?? hpd(23, 301, 11);
        }
        public static System.String M() {
            return hpc[24] ?? hpd(24, 312, 4);
        }
        public static System.String m() {
            return hpc[25] ?? hpd(25, 316, 12);
        }
        public static System.String N() {
            return hpc[26] ?? hpd(26, 328, 12);
        }
        public static System.String n() {
            return hpc[27] ?? hpd(27, 340, 12);
        }
        public static System.String O() {
            // Reads 36 bytes from 352 through 387, so o starts at 388 and runs 31 bytes to 418.
            return hpc[28] ?? hpd(28, 352, 36);
        }
        public static System.String o() {
            return hpc[29] ?? hpd(29, 388, 31);
        }
        public static System.String P() {
            return hpc[30] ?? hpd(30, 419, 18);
        }
        public static System.String p() {
            return hpc[31] ?? hpd(31, 437, 25);
        }
        public static System.String Q() {
            return hpc[32] ?? hpd(32, 462, 26);
        }
        public static System.String q() {
            return hpc[33] ?? hpd(33, 488, 21);
        }
        public static System.String R() {
            // Reads 49 bytes from 509, ending at 557; r starts at 558 (509 + 49).
            return hpc[34] ?? hpd(34, 509, 49);
        }
        public static System.String r() {
            return hpc[35] ?? hpd(35, 558, 18);
        }
        public static System.String S() {
            return hpc[36] ?? hpd(36, 576, 4);
        }
        public static System.String s() {
            return hpc[37] ?? hpd(37, 580, 2);
        }
        public static System.String T() {
            // Reads 48 bytes from 582 through 629, so t starts at 630 and covers 35 bytes up to
            // 664.
            return hpc[38] ?? hpd(38, 582, 48);
        }
        public static System.String t() {
            return hpc[39] ?? hpd(39, 630, 35);
        }
        public static System.String U() {
            return hpc[40] ?? hpd(40, 665, 5);
        }
        public static System.String u() {
            return hpc[41] ?? hpd(41, 670, 6);
        }
        public static System.String V() {
            // Single byte at 676, ending at 677, which is where both v and W start.
            return hpc[42] ?? hpd(42, 676, 1);
        }
        public static System.String v() {
            // Count 0 makes GetString return an empty string. Because an empty string is non-null,
            // it is cached in hpc[43], and later calls return it without calling hpd again. The
            // slice uses no bytes, so W starts at the same offset, 677.
            return hpc[43] ?? hpd(43, 677, 0);
        }
        public static System.String W() {
            // Starts at 677, the same offset as v, because v's slice is empty. It reads 10 bytes,
            // 677 through 686.
            return hpc[44] ?? hpd(44, 677, 10);
        }
        public static System.String w() {
            return hpc[45] ?? hpd(45, 687, 1);
        }
        public static System.String X() {
            return hpc[46] ?? hpd(46, 688, 15);
        }
        public static System.String x() {
            return hpc[47] ?? hpd(47, 703, 11);
        }
        public static System.String Y() {
            return hpc[48] ?? hpd(48, 714, 13);
        }
        public static System.String y() {
            return hpc[49] ?? hpd(49, 727, 15);
        }
        public static System.String Z() {
            return hpc[50] ?? hpd(50, 742, 12);
        }
        public static System.String z() {
            // Reads 30 bytes from 754 through 783; aA starts at 784 = 754 + 30.
            return hpc[51] ?? hpd(51, 754, 30);
        }
        public static System.String aA() {
            // Reads 40 bytes from 784 through 823, so aa starts at 824.
            return hpc[52] ?? hpd(52, 784, 40);
        }
        public static System.String aa() {
            return hpc[53] ?? hpd(53, 824, 7);
        }
        public static System.String aB() {
            return hpc[54] ?? hpd(54, 831, 6);
        }
        public static System.String ab() {
            return hpc[55] ?? hpd(55, 837, 5);
        }
        public static System.String aC() {
            // Slot 56 is a one-byte slice at offset 842; ac continues at 843.
            return hpc[56] ?? hpd(56, 842, 1);
        }
        public static System.String ac() {
            return hpc[57] ?? hpd(57, 843, 15);
        }
        public static System.String aD() {
            return hpc[58] ?? hpd(58, 858, 13);
        }
        public static System.String ad() {
            return hpc[59] ?? hpd(59, 871, 3);
        }
        public static System.String aE() {
            return hpc[60] ?? hpd(60, 874, 13);
        }
        public static System.String ae() {
            return hpc[61] ?? hpd(61, 887, 20);
        }
        public static System.String aF() {
            return hpc[62] ?? hpd(62, 907, 14);
        }
        public static System.String af() {
            return hpc[63] ?? hpd(63, 921, 13);
        }
        public static System.String aG() {
            return hpc[64] ?? hpd(64, 934, 9);
        }
        public static System.String ag() {
            return hpc[65] ?? hpd(65, 943, 8);
        }
        public static System.String aH() {
            return hpc[66] ?? hpd(66, 951, 13);
        }
        public static System.String ah() {
            return hpc[67] ?? hpd(67, 964, 15);
        }
        public static System.String aI() {
            return hpc[68] ?? hpd(68, 979, 13);
        }
        public static System.String ai() {
            return hpc[69] ?? hpd(69, 992, 9);
        }
        public static System.String aJ() {
            return hpc[70] ?? hpd(70, 1001, 5);
        }
        public static System.String aj() {
            return hpc[71] ?? hpd(71, 1006, 11);
        }
        public static System.String aK() {
            return hpc[72] ?? hpd(72, 1017, 7);
        }
        public static System.String ak() {
            return hpc[73] ?? hpd(73, 1024, 13);
        }
        public static System.String aL() {
            return hpc[74] ?? hpd(74, 1037, 9);
        }
        public static System.String al() {
            return hpc[75] ?? hpd(75, 1046, 15);
        }
        public static System.String aM() {
            return hpc[76] ?? hpd(76, 1061, 16);
        }
        public static System.String am() {
            return hpc[77] ?? hpd(77, 1077, 14);
        }
        public static System.String aN() {
            return hpc[78] ?? hpd(78, 1091, 21);
        }
        public static System.String an() {
            return hpc[79] ?? hpd(79, 1112, 15);
        }
        public static System.String aO() {
            return hpc[80] ?? hpd(80, 1127, 15);
        }
        public static System.String ao() {
            return hpc[81] ?? hpd(81, 1142, 16);
        }
        public static System.String aP() {
            return hpc[82] ?? hpd(82, 1158, 7);
        }
        public static System.String ap() {
            // Single byte at 1165. aQ then takes two bytes (1166 and 1167), and aq takes the
            // single byte at 1168.
            return hpc[83] ?? hpd(83, 1165, 1);
        }
        public static System.String aQ() {
            return hpc[84] ?? hpd(84, 1166, 2);
        }
        public static System.String aq() {
            return hpc[85] ?? hpd(85, 1168, 1);
        }
        public static System.String aR() {
            return hpc[86] ?? hpd(86, 1169, 5);
        }
        public static System.String ar() {
            return hpc[87] ?? hpd(87, 1174, 6);
        }
        public static System.String aS() {
            return hpc[88] ?? hpd(88, 1180, 18);
        }
        /// <summary>
        /// The @ prefix lets the C# keyword "as" serve as a method name. The method reads 5 bytes
        /// from 1198, ending at 1202.
        /// </summary>
        public static System.String @as() {
            return hpc[89] ?? hpd(89, 1198, 5);
        }
        public static System.String aT() {
            return hpc[90] ?? hpd(90, 1203, 5);
        }
        public static System.String at() {
            return hpc[91] ?? hpd(91, 1208, 5);
        }
        public static System.String aU() {
            // Reads 54 bytes from 1213 through 1266; au starts at 1213 + 54 = 1267.
            return hpc[92] ?? hpd(92, 1213, 54);
        }
        public static System.String au() {
            return hpc[93] ?? hpd(93, 1267, 2);
        }
        public static System.String aV() {
            return hpc[94] ?? hpd(94, 1269, 2);
        }
        public static System.String av() {
            return hpc[95] ?? hpd(95, 1271, 18);
        }
        public static System.String aW() {
            return hpc[96] ?? hpd(96, 1289, 3);
        }
        public static System.String aw() {
            return hpc[97] ?? hpd(97, 1292, 28);
        }
        public static System.String aX() {
            // Reads 43 bytes from 1320; the slice ends at 1362, just before ax's start at 1363.
            return hpc[98] ?? hpd(98, 1320, 43);
        }
        public static System.String ax() {
            // Reads 58 bytes from 1363 through 1420; aY starts at 1421 = 1363 + 58.
            return hpc[99] ?? hpd(99, 1363, 58);
        }
        public static System.String aY() {
            return hpc[100] ?? hpd(100, 1421, 10);
        }
        public static System.String ay() {
            return hpc[101] ?? hpd(101, 1431, 19);
        }
        public static System.String aZ() {
            return hpc[102] ?? hpd(102, 1450, 8);
        }
        public static System.String az() {
            return hpc[103] ?? hpd(103, 1458, 1);
        }
        public static System.String BA() {
            return hpc[104] ?? hpd(104, 1459, 6);
        }
        public static System.String Ba() {
            return hpc[105] ?? hpd(105, 1465, 10);
        }
        public static System.String BB() {
            return hpc[106] ?? hpd(106, 1475, 27);
        }
        public static System.String Bb() {
            return hpc[107] ?? hpd(107, 1502, 6);
        }
        public static System.String BC() {
            return hpc[108] ?? hpd(108, 1508, 22);
        }
        public static System.String Bc() {
            return hpc[109] ?? hpd(109, 1530, 8);
        }
        public static System.String BD() {
            return hpc[110] ?? hpd(110, 1538, 2);
        }
        public static System.String Bd() {
            // Single byte at 1540, following BD's two bytes at 1538 and 1539; BE starts at 1541.
            return hpc[111] ?? hpd(111, 1540, 1);
        }
        public static System.String BE() {
            return hpc[112] ?? hpd(112, 1541, 26);
        }
        public static System.String Be() {
            return hpc[113] ?? hpd(113, 1567, 8);
        }
        public static System.String BF() {
            return hpc[114] ?? hpd(114, 1575, 10);
        }
        public static System.String Bf() {
            return hpc[115] ?? hpd(115, 1585, 12);
        }
        public static System.String BG() {
            return hpc[116] ?? hpd(116, 1597, 5);
        }
        public static System.String Bg() {
            return hpc[117] ?? hpd(117, 1602, 7);
        }
        public static System.String BH() {
            return hpc[118] ?? hpd(118, 1609, 9);
        }
        public static System.String Bh() {
            return hpc[119] ?? hpd(119, 1618, 7);
        }
        public static System.String BI() {
            return hpc[120] ?? hpd(120, 1625, 6);
        }
        public static System.String Bi() {
            return hpc[121] ?? hpd(121, 1631, 7);
        }
        public static System.String BJ() {
            return hpc[122] ?? hpd(122, 1638, 8);
        }
        public static System.String Bj() {
            return hpc[123] ?? hpd(123, 1646, 7);
        }
        public static System.String BK() {
            return hpc[124] ?? hpd(124, 1653, 8);
        }
        public static System.String Bk() {
            return hpc[125] ?? hpd(125, 1661, 8);
        }
        public static System.String BL() {
            return hpc[126] ?? hpd(126, 1669, 9);
        }
        public static System.String Bl() {
            return hpc[127] ?? hpd(127, 1678, 9);
        }
        public static System.String BM() {
            return hpc[128] ?? hpd(128, 1687, 10);
        }
        public static System.String Bm() {
            return hpc[129] ?? hpd(129, 1697, 11);
        }
        public static System.String BN() {
            return hpc[130] ?? hpd(130, 1708, 11);
        }
        public static System.String Bn() {
            return hpc[131] ?? hpd(131, 1719, 3);
        }
        public static System.String BO() {
            return hpc[132] ?? hpd(132, 1722, 5);
        }
        public static System.String Bo() {
            return hpc[133] ?? hpd(133, 1727, 7);
        }
        public static System.String BP() {
            return hpc[134] ?? hpd(134, 1734, 9);
        }
        public static System.String Bp() {
            return hpc[135] ?? hpd(135, 1743, 8);
        }
        public static System.String BQ() {
            return hpc[136] ?? hpd(136, 1751, 9);
        }
        public static System.String Bq() {
            return hpc[137] ?? hpd(137, 1760, 10);
        }
        public static System.String BR() {
            return hpc[138] ?? hpd(138, 1770, 9);
        }
        public static System.String Br() {
            return hpc[139] ?? hpd(139, 1779, 10);
        }
        public static System.String BS() {
            return hpc[140] ?? hpd(140, 1789, 5);
        }
        public static System.String Bs() {
            return hpc[141] ?? hpd(141, 1794, 7);
        }
        public static System.String BT() {
            return hpc[142] ?? hpd(142, 1801, 9);
        }
        public static System.String Bt() {
            return hpc[143] ?? hpd(143, 1810, 5);
        }
        public static System.String BU() {
            return hpc[144] ?? hpd(144, 1815, 7);
        }
        public static System.String Bu() {
            return hpc[145] ?? hpd(145, 1822, 9);
        }
        public static System.String BV() {
            return hpc[146] ?? hpd(146, 1831, 11);
        }
        public static System.String Bv() {
            return hpc[147] ?? hpd(147, 1842, 9);
        }
        public static System.String BW() {
            // Reads 23 bytes from 1851 through 1873, so Bw starts at 1874.
            return hpc[148] ?? hpd(148, 1851, 23);
        }
        public static System.String Bw() {
            return hpc[149] ?? hpd(149, 1874, 9);
        }
        public static System.String BX() {
            return hpc[150] ?? hpd(150, 1883, 15);
        }
        public static System.String Bx() {
            return hpc[151] ?? hpd(151, 1898, 7);
        }
        public static System.String BY() {
            return hpc[152] ?? hpd(152, 1905, 9);
        }
        public static System.String By() {
            return hpc[153] ?? hpd(153, 1914, 14);
        }
        public static System.String BZ() {
            return hpc[154] ?? hpd(154, 1928, 27);
        }
        public static System.String Bz() {
            return hpc[155] ?? hpd(155, 1955, 19);
        }
        public static System.String bA() {
            // The longest slice in the table: 86 bytes from 1974 through 2059. ba starts at 2060 =
            // 1974 + 86. A character decoded from this slice appears in the result only after the
            // whole 86-byte range has been read.
            return hpc[156] ?? hpd(156, 1974, 86);
        }
        public static System.String ba() {
            return hpc[157] ?? hpd(157, 2060, 12);
        }
        public static System.String bB() {
            return hpc[158] ?? hpd(158, 2072, 29);
        }
        public static System.String bb() {
            return hpc[159] ?? hpd(159, 2101, 7);
        }
        public static System.String bC() {
            return hpc[160] ?? hpd(160, 2108, 12);
        }
        public static System.String bc() {
            return hpc[161] ?? hpd(161, 2120, 9);
        }
        public static System.String bD() {
            return hpc[162] ?? hpd(162, 2129, 10);
        }
        public static System.String bd() {
            // Reads 77 bytes from 2139 through 2215; bE starts at 2216 = 2139 + 77.
            return hpc[163] ?? hpd(163, 2139, 77);
        }
        public static System.String bE() {
            return hpc[164] ?? hpd(164, 2216, 8);
        }
        public static System.String be() {
            // Reads 30 bytes from 2224, ending at 2253, so bF starts at 2254.
            return hpc[165] ?? hpd(165, 2224, 30);
        }
        public static System.String bF() {
            return hpc[166] ?? hpd(166, 2254, 10);
        }
        public static System.String bf() {
            return hpc[167] ?? hpd(167, 2264, 8);
        }
        public static System.String bG() {
            return hpc[168] ?? hpd(168, 2272, 13);
        }
        public static System.String bg() {
            return hpc[169] ?? hpd(169, 2285, 20);
        }
        public static System.String bH() {
            return hpc[170] ?? hpd(170, 2305, 6);
        }
        public static System.String bh() {
            return hpc[171] ?? hpd(171, 2311, 18);
        }
        public static System.String bI() {
            return hpc[172] ?? hpd(172, 2329, 9);
        }
        public static System.String bi() {
            return hpc[173] ?? hpd(173, 2338, 12);
        }
        public static System.String bJ() {
            return hpc[174] ?? hpd(174, 2350, 12);
        }
        public static System.String bj() {
            return hpc[175] ?? hpd(175, 2362, 15);
        }
        public static System.String bK() {
            return hpc[176] ?? hpd(176, 2377, 13);
        }
        public static System.String bk() {
            return hpc[177] ?? hpd(177, 2390, 10);
        }
        public static System.String bL() {
            return hpc[178] ?? hpd(178, 2400, 4);
        }
        public static System.String bl() {
            return hpc[179] ?? hpd(179, 2404, 5);
        }
        public static System.String bM() {
            return hpc[180] ?? hpd(180, 2409, 7);
        }
        public static System.String bm() {
            return hpc[181] ?? hpd(181, 2416, 9);
        }
        public static System.String bN() {
            return hpc[182] ?? hpd(182, 2425, 8);
        }
        public static System.String bn() {
            return hpc[183] ?? hpd(183, 2433, 8);
        }
        public static System.String bO() {
            return hpc[184] ?? hpd(184, 2441, 6);
        }
        public static System.String bo() {
            return hpc[185] ?? hpd(185, 2447, 12);
        }
        public static System.String bP() {
            return hpc[186] ?? hpd(186, 2459, 16);
        }
        public static System.String bp() {
            return hpc[187] ?? hpd(187, 2475, 10);
        }
        public static System.String bQ() {
            return hpc[188] ?? hpd(188, 2485, 19);
        }
        public static System.String bq() {
            return hpc[189] ?? hpd(189, 2504, 9);
        }
        public static System.String bR() {
            return hpc[190] ?? hpd(190, 2513, 12);
        }
        public static System.String br() {
            return hpc[191] ?? hpd(191, 2525, 6);
        }
        public static System.String bS() {
            return hpc[192] ?? hpd(192, 2531, 14);
        }
        public static System.String bs() {
            return hpc[193] ?? hpd(193, 2545, 4);
        }
        public static System.String bT() {
            // Reads 27 bytes from 2549; bt starts at 2576 = 2549 + 27.
            return hpc[194] ?? hpd(194, 2549, 27);
        }
        public static System.String bt() {
            return hpc[195] ?? hpd(195, 2576, 11);
        }
        public static System.String bU() {
            return hpc[196] ?? hpd(196, 2587, 24);
        }
        public static System.String bu() {
            return hpc[197] ?? hpd(197, 2611, 6);
        }
        public static System.String bV() {
            return hpc[198] ?? hpd(198, 2617, 8);
        }
        public static System.String bv() {
            return hpc[199] ?? hpd(199, 2625, 8);
        }
        public static System.String bW() {
            return hpc[200] ?? hpd(200, 2633, 9);
        }
        public static System.String bw() {
            return hpc[201] ?? hpd(201, 2642, 5);
        }
        public static System.String bX() {
            return hpc[202] ?? hpd(202, 2647, 8);
        }
        public static System.String bx() {
            return hpc[203] ?? hpd(203, 2655, 17);
        }
        public static System.String bY() {
            return hpc[204] ?? hpd(204, 2672, 6);
        }
        public static System.String by() {
            return hpc[205] ?? hpd(205, 2678, 22);
        }
        public static System.String bZ() {
            return hpc[206] ?? hpd(206, 2700, 9);
        }
        public static System.String bz() {
            // Reads 25 bytes from 2709 through 2733, so CA starts at 2734.
            return hpc[207] ?? hpd(207, 2709, 25);
        }
        public static System.String CA() {
            return hpc[208] ?? hpd(208, 2734, 7);
        }
        public static System.String Ca() {
            return hpc[209] ?? hpd(209, 2741, 7);
        }
        public static System.String CB() {
            return hpc[210] ?? hpd(210, 2748, 9);
        }
        public static System.String Cb() {
            return hpc[211] ?? hpd(211, 2757, 10);
        }
        public static System.String CC() {
            return hpc[212] ?? hpd(212, 2767, 6);
        }
        public static System.String Cc() {
            return hpc[213] ?? hpd(213, 2773, 19);
        }
        public static System.String CD() {
            return hpc[214] ?? hpd(214, 2792, 6);
        }
        public static System.String Cd() {
            return hpc[215] ?? hpd(215, 2798, 17);
        }
        public static System.String CE() {
            return hpc[216] ?? hpd(216, 2815, 10);
        }
        public static System.String Ce() {
            return hpc[217] ?? hpd(217, 2825, 12);
        }
        public static System.String CF() {
            return hpc[218] ?? hpd(218, 2837, 9);
        }
        public static System.String Cf() {
            return hpc[219] ?? hpd(219, 2846, 12);
        }
        public static System.String CG() {
            return hpc[220] ?? hpd(220, 2858, 14);
        }
        public static System.String Cg() {
            return hpc[221] ?? hpd(221, 2872, 10);
        }
        public static System.String CH() {
            return hpc[222] ?? hpd(222, 2882, 11);
        }
        public static System.String Ch() {
            return hpc[223] ?? hpd(223, 2893, 10);
        }
        public static System.String CI() {
            return hpc[224] ?? hpd(224, 2903, 12);
        }
        public static System.String Ci() {
            return hpc[225] ?? hpd(225, 2915, 12);
        }
        public static System.String CJ() {
            return hpc[226] ?? hpd(226, 2927, 11);
        }
        public static System.String Cj() {
            return hpc[227] ?? hpd(227, 2938, 5);
        }
        public static System.String CK() {
            // Slot 228 reads 4 bytes from 2943, ending at 2946; Ck starts at 2947.
            return hpc[228] ?? hpd(228, 2943, 4);
        }
        public static System.String Ck() {
            return hpc[229] ?? hpd(229, 2947, 5);
        }
        public static System.String CL() {
            return hpc[230] ?? hpd(230, 2952, 5);
        }
        public static System.String Cl() {
            return hpc[231] ?? hpd(231, 2957, 5);
        }
        public static System.String CM() {
            return hpc[232] ?? hpd(232, 2962, 4);
        }
        public static System.String Cm() {
            return hpc[233] ?? hpd(233, 2966, 4);
        }
        public static System.String CN() {
            return hpc[234] ?? hpd(234, 2970, 10);
        }
        public static System.String Cn() {
            return hpc[235] ?? hpd(235, 2980, 7);
        }
        public static System.String CO() {
            return hpc[236] ?? hpd(236, 2987, 11);
        }
        public static System.String Co() {
            return hpc[237] ?? hpd(237, 2998, 11);
        }
        public static System.String CP() {
            return hpc[238] ?? hpd(238, 3009, 17);
        }
        public static System.String Cp() {
            return hpc[239] ?? hpd(239, 3026, 8);
        }
        public static System.String CQ() {
            return hpc[240] ?? hpd(240, 3034, 11);
        }
        public static System.String Cq() {
            return hpc[241] ?? hpd(241, 3045, 6);
        }
        public static System.String CR() {
            return hpc[242] ?? hpd(242, 3051, 13);
        }
        public static System.String Cr() {
            return hpc[243] ?? hpd(243, 3064, 8);
        }
        public static System.String CS() {
            // Reads 32 bytes from 3072 through 3103; Cs starts at 3104 = 3072 + 32.
            return hpc[244] ?? hpd(244, 3072, 32);
        }
        public static System.String Cs() {
            return hpc[245] ?? hpd(245, 3104, 7);
        }
        public static System.String CT() {
            return hpc[246] ?? hpd(246, 3111, 9);
        }
        public static System.String Ct() {
            return hpc[247] ?? hpd(247, 3120, 10);
        }
        public static System.String CU() {
            return hpc[248] ?? hpd(248, 3130, 9);
        }
        public static System.String Cu() {
            return hpc[249] ?? hpd(249, 3139, 6);
        }
        public static System.String CV() {
            // Reads 24 bytes from 3145; Cv starts at 3169 = 3145 + 24.
            return hpc[250] ?? hpd(250, 3145, 24);
        }
        public static System.String Cv() {
            return hpc[251] ?? hpd(251, 3169, 10);
        }
        public static System.String CW() {
            return hpc[252] ?? hpd(252, 3179, 10);
        }
        public static System.String Cw() {
            return hpc[253] ?? hpd(253, 3189, 11);
        }
        public static System.String CX() {
            return hpc[254] ?? hpd(254, 3200, 7);
        }
        public static System.String Cx() {
            return hpc[255] ?? hpd(255, 3207, 16);
        }
        public static System.String CY() {
            return hpc[256] ?? hpd(256, 3223, 19);
        }
        public static System.String Cy() {
            return hpc[257] ?? hpd(257, 3242, 11);
        }
        public static System.String CZ() {
            return hpc[258] ?? hpd(258, 3253, 8);
        }
        public static System.String Cz() {
            return hpc[259] ?? hpd(259, 3261, 12);
        }
        public static System.String cA() {
            return hpc[260] ?? hpd(260, 3273, 4);
        }
        public static System.String ca() {
            // Reads 25 bytes from 3277 through 3301, so cB starts at 3302.
            return hpc[261] ?? hpd(261, 3277, 25);
        }
        public static System.String cB() {
            return hpc[262] ?? hpd(262, 3302, 7);
        }
        public static System.String cb() {
            return hpc[263] ?? hpd(263, 3309, 17);
        }
        public static System.String cC() {
            return hpc[264] ?? hpd(264, 3326, 8);
        }
        public static System.String cc() {
            return hpc[265] ?? hpd(265, 3334, 21);
        }
        public static System.String cD() {
            return hpc[266] ?? hpd(266, 3355, 14);
        }
        public static System.String cd() {
            return hpc[267] ?? hpd(267, 3369, 13);
        }
        public static System.String cE() {
            return hpc[268] ?? hpd(268, 3382, 16);
        }
        public static System.String ce() {
            return hpc[269] ?? hpd(269, 3398, 14);
        }
        public static System.String cF() {
            return hpc[270] ?? hpd(270, 3412, 9);
        }
        public static System.String cf() {
            return hpc[271] ?? hpd(271, 3421, 9);
        }
        public static System.String cG() {
            return hpc[272] ?? hpd(272, 3430, 12);
        }
        public static System.String cg() {
            return hpc[273] ?? hpd(273, 3442, 13);
        }
        public static System.String cH() {
            return hpc[274] ?? hpd(274, 3455, 5);
        }
        public static System.String ch() {
            return hpc[275] ?? hpd(275, 3460, 14);
        }
        public static System.String cI() {
            return hpc[276] ?? hpd(276, 3474, 9);
        }
        public static System.String ci() {
            return hpc[277] ?? hpd(277, 3483, 9);
        }
        public static System.String cJ() {
            return hpc[278] ?? hpd(278, 3492, 12);
        }
        public static System.String cj() {
            return hpc[279] ?? hpd(279, 3504, 16);
        }
        public static System.String cK() {
            return hpc[280] ?? hpd(280, 3520, 11);
        }
        public static System.String ck() {
            return hpc[281] ?? hpd(281, 3531, 5);
        }
        public static System.String cL() {
            return hpc[282] ?? hpd(282, 3536, 13);
        }
        public static System.String cl() {
            return hpc[283] ?? hpd(283, 3549, 7);
        }
        public static System.String cM() {
            return hpc[284] ?? hpd(284, 3556, 11);
        }
        public static System.String cm() {
            return hpc[285] ?? hpd(285, 3567, 7);
        }
        public static System.String cN() {
            return hpc[286] ?? hpd(286, 3574, 8);
        }
        public static System.String cn() {
            return hpc[287] ?? hpd(287, 3582, 10);
        }
        public static System.String cO() {
            return hpc[288] ?? hpd(288, 3592, 8);
        }
        public static System.String co() {
            return hpc[289] ?? hpd(289, 3600, 9);
        }
        public static System.String cP() {
            return hpc[290] ?? hpd(290, 3609, 8);
        }
        public static System.String cp() {
            return hpc[291] ?? hpd(291, 3617, 15);
        }
        public static System.String cQ() {
            return hpc[292] ?? hpd(292, 3632, 7);
        }
        public static System.String cq() {
            return hpc[293] ?? hpd(293, 3639, 12);
        }
        public static System.String cR() {
            return hpc[294] ?? hpd(294, 3651, 5);
        }
        public static System.String cr() {
            // Reads 25 bytes from 3656; cS starts at 3681 = 3656 + 25, and takes 4 bytes.
            return hpc[295] ?? hpd(295, 3656, 25);
        }
        public static System.String cS() {
            return hpc[296] ?? hpd(296, 3681, 4);
        }
        public static System.String cs() {
            return hpc[297] ?? hpd(297, 3685, 3);
        }
        public static System.String cT() {
            return hpc[298] ?? hpd(298, 3688, 7);
        }
        public static System.String ct() {
            return hpc[299] ?? hpd(299, 3695, 8);
        }
        public static System.String cU() {
            return hpc[300] ?? hpd(300, 3703, 21);
        }
        public static System.String cu() {
            // Reads 27 bytes from 3724 through 3750, so cV starts at 3751.
            return hpc[301] ?? hpd(301, 3724, 27);
        }
        public static System.String cV() {
            return hpc[302] ?? hpd(302, 3751, 6);
        }
        public static System.String cv() {
            return hpc[303] ?? hpd(303, 3757, 6);
        }
        public static System.String cW() {
            return hpc[304] ?? hpd(304, 3763, 10);
        }
        public static System.String cw() {
            return hpc[305] ?? hpd(305, 3773, 7);
        }
        public static System.String cX() {
            return hpc[306] ?? hpd(306, 3780, 8);
        }
        public static System.String cx() {
            return hpc[307] ?? hpd(307, 3788, 12);
        }
        public static System.String cY() {
            return hpc[308] ?? hpd(308, 3800, 8);
        }
        public static System.String cy() {
            return hpc[309] ?? hpd(309, 3808, 7);
        }
        public static System.String cZ() {
            return hpc[310] ?? hpd(310, 3815, 9);
        }
        public static System.String cz() {
            return hpc[311] ?? hpd(311, 3824, 7);
        }
        public static System.String DA() {
            return hpc[312] ?? hpd(312, 3831, 8);
        }
        public static System.String Da() {
            return hpc[313] ?? hpd(313, 3839, 12);
        }
        public static System.String DB() {
            return hpc[314] ?? hpd(314, 3851, 10);
        }
        public static System.String Db() {
            return hpc[315] ?? hpd(315, 3861, 17);
        }
        public static System.String DC() {
            return hpc[316] ?? hpd(316, 3878, 7);
        }
        public static System.String Dc() {
            return hpc[317] ?? hpd(317, 3885, 7);
        }
        public static System.String DD() {
            return hpc[318] ?? hpd(318, 3892, 10);
        }
        public static System.String Dd() {
            return hpc[319] ?? hpd(319, 3902, 11);
        }
        public static System.String DE() {
            return hpc[320] ?? hpd(320, 3913, 9);
        }
        public static System.String De() {
            return hpc[321] ?? hpd(321, 3922, 7);
        }
        public static System.String DF() {
            return hpc[322] ?? hpd(322, 3929, 8);
        }
        public static System.String Df() {
            return hpc[323] ?? hpd(323, 3937, 15);
        }
        public static System.String DG() {
            return hpc[324] ?? hpd(324, 3952, 16);
        }
        public static System.String Dg() {
            return hpc[325] ?? hpd(325, 3968, 13);
        }
        public static System.String DH() {
            return hpc[326] ?? hpd(326, 3981, 13);
        }
        public static System.String Dh() {
            return hpc[327] ?? hpd(327, 3994, 18);
        }
        public static System.String DI() {
            // Reads 18 bytes from 4012 through 4029; Di starts at 4030.
            return hpc[328] ?? hpd(328, 4012, 18);
        }
        public static System.String Di() {
            return hpc[329] ?? hpd(329, 4030, 11);
        }
        public static System.String DJ() {
            return hpc[330] ?? hpd(330, 4041, 6);
        }
        public static System.String Dj() {
            return hpc[331] ?? hpd(331, 4047, 9);
        }
        public static System.String DK() {
            return hpc[332] ?? hpd(332, 4056, 10);
        }
        public static System.String Dk() {
            return hpc[333] ?? hpd(333, 4066, 18);
        }
        public static System.String DL() {
            return hpc[334] ?? hpd(334, 4084, 14);
        }
        public static System.String Dl() {
            return hpc[335] ?? hpd(335, 4098, 20);
        }
        public static System.String DM() {
            return hpc[336] ?? hpd(336, 4118, 12);
        }
        public static System.String Dm() {
            return hpc[337] ?? hpd(337, 4130, 18);
        }
        public static System.String DN() {
            return hpc[338] ?? hpd(338, 4148, 5);
        }
        public static System.String Dn() {
            return hpc[339] ?? hpd(339, 4153, 7);
        }
        public static System.String DO() {
            return hpc[340] ?? hpd(340, 4160, 5);
        }
        public static System.String Do() {
            return hpc[341] ?? hpd(341, 4165, 6);
        }
        public static System.String DP() {
            return hpc[342] ?? hpd(342, 4171, 7);
        }
        public static System.String Dp() {
            // Reads 21 bytes from 4178; DQ starts at 4199 = 4178 + 21.
            return hpc[343] ?? hpd(343, 4178, 21);
        }
        public static System.String DQ() {
            return hpc[344] ?? hpd(344, 4199, 13);
        }
        public static System.String Dq() {
            return hpc[345] ?? hpd(345, 4212, 4);
        }
        public static System.String DR() {
            return hpc[346] ?? hpd(346, 4216, 21);
        }
        public static System.String Dr() {
            return hpc[347] ?? hpd(347, 4237, 7);
        }
        public static System.String DS() {
            return hpc[348] ?? hpd(348, 4244, 19);
        }
        public static System.String Ds() {
            return hpc[349] ?? hpd(349, 4263, 10);
        }
        public static System.String DT() {
            return hpc[350] ?? hpd(350, 4273, 20);
        }
        public static System.String Dt() {
            return hpc[351] ?? hpd(351, 4293, 11);
        }
        public static System.String DU() {
            // Reads 23 bytes from 4304 through 4326, so Du starts at 4327 and takes 10 bytes.
            return hpc[352] ?? hpd(352, 4304, 23);
        }
        public static System.String Du() {
            return hpc[353] ?? hpd(353, 4327, 10);
        }
        public static System.String DV() {
            // The last slot, 354, reads 15 bytes from 4337 through 4351. Calling it therefore
            // needs hpb to hold at least 4352 bytes and hpc to hold at least 355 entries.
            return hpc[354] ?? hpd(354, 4337, 15);
        }
    }
}
