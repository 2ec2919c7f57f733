/*
 * Serves text from one static table of strings, hpc, indexed by slot number. The static
 * constructor creates the table with 1436 elements and stores the same String.Empty reference in
 * each, and every accessor below returns the element at its own fixed slot. An accessor reads
 * hpc[slot] and evaluates hpd(slot, 4352, 0) only when that element is null; the two trailing
 * constants are the same in every call. The parameterless accessors take the consecutive slots 355
 * to 1434 in declaration order, and baa takes 1435, the last valid index. Because Strings derives
 * from cal, each accessor can also be called through Strings.
 */
namespace baa {
    // Accessorii pe care codul îi cheamă și pe care cal.cs nu îi are, în aceeași formă slot/offset.
    // Lungimile lor în tabel nu se cunosc (count 0); tabelul e gol, așa că hpd nu ajunge să fie chemat.
    internal partial class cal {
        // Tabel gol: fiecare slot are deja șirul vid, deci niciun accesor nu decodează și niciunul nu aruncă.
        static cal() {
            // 1436 is the element count, so indexes 0 to 1435 are valid, and 1435, read by baa, is
            // the highest one used. An accessor given slot 1436 or more would still compile,
            // because the index is a constant while the size is only fixed at run time, but it
            // would throw IndexOutOfRangeException on its first call. An accessor added after baa
            // therefore also needs this count raised. Slots 0 to 354 are allocated, but no
            // accessor below reads them.
            hpc = new System.String[1436];
            // Array.Fill writes one reference into all 1436 elements, so right after
            // initialization object.ReferenceEquals(@add(), aSn()) is true, as it is for any two
            // accessors whose slots have not been reassigned. Without this call each element would
            // keep the default value null, and every accessor's first call would take the
            // right-hand side of ?? and call hpd instead of returning directly.
            System.Array.Fill(hpc, System.String.Empty);
        }
        public static System.String @add() {
            // The ?? operator evaluates hpc[355] once and returns it when it is not null; only a
            // null element makes it call hpd, with 355 as the first argument. Every accessor
            // repeats its own index as that first argument, so the number read and the number
            // passed to hpd agree; changing one side alone would hand a null slot to hpd under a
            // different number than the one read.
            return hpc[355] ?? hpd(355, 4352, 0);
        }
        public static System.String @if() {
            return hpc[356] ?? hpd(356, 4352, 0);
        }
        public static System.String @in() {
            return hpc[357] ?? hpd(357, 4352, 0);
        }
        public static System.String @is() {
            return hpc[358] ?? hpd(358, 4352, 0);
        }
        /// <summary>
        /// aag opens the unescaped names at slot 359. From here the slot can be found by counting:
        /// each declaration takes the next integer, so aAi is 360, aai 361 and aaj 362, without a
        /// skipped or repeated number through 1435.
        /// </summary>
        public static System.String aag() {
            return hpc[359] ?? hpd(359, 4352, 0);
        }
        /// <summary>
        /// aAi and aai, at 360 and 361, differ only in the case of one letter. C# identifiers are
        /// case-sensitive, so both compile side by side, and a call written with the wrong case
        /// still compiles and silently returns the neighbouring slot instead of the intended one.
        /// </summary>
        public static System.String aAi() {
            return hpc[360] ?? hpd(360, 4352, 0);
        }
        /// <summary>
        /// A rename of aai has to match case exactly: a case-insensitive text search for aai also
        /// finds aAi, and a rename that ignores case would touch calls to both accessors, moving
        /// some callers from slot 361 to slot 360 or back.
        /// </summary>
        public static System.String aai() {
            return hpc[361] ?? hpd(361, 4352, 0);
        }
        /// <summary>
        /// Every accessor is static and declared on cal, so no instance is needed to call it. Since
        /// Strings derives from cal, Strings.aaj() binds to this same method at compile time and
        /// reads the same slot, 362; a static method with the same name and no parameters declared
        /// on Strings would hide it for calls written through Strings.
        /// </summary>
        public static System.String aaj() {
            return hpc[362] ?? hpd(362, 4352, 0);
        }
        /// <summary>
        /// An accessor does one array read and, only for a null element, one call; it takes no
        /// arguments and holds no state of its own, so calling aaL repeatedly returns whatever is
        /// stored at slot 363 at the moment of each call.
        /// </summary>
        public static System.String aaL() {
            return hpc[363] ?? hpd(363, 4352, 0);
        }
        /// <summary>
        /// The return type is spelled System.String because no using directive is in scope here; it
        /// is the same type as the keyword string, so aam() can be assigned to a string variable
        /// without conversion. The same spelling appears in baa's parameters further down.
        /// </summary>
        public static System.String aam() {
            return hpc[364] ?? hpd(364, 4352, 0);
        }
        public static System.String aaN() {
            return hpc[365] ?? hpd(365, 4352, 0);
        }
        public static System.String aan() {
            return hpc[366] ?? hpd(366, 4352, 0);
        }
        /// <summary>
        /// No accessor assigns to hpc; only the static constructor does. If slot 367 ever held
        /// null, each call to aaO would evaluate hpd again, since nothing here stores hpd's result
        /// back; whether the slot stays null after such a call depends only on hpd itself.
        /// </summary>
        public static System.String aaO() {
            return hpc[367] ?? hpd(367, 4352, 0);
        }
        /// <summary>
        /// Nothing in an accessor depends on culture, thread or call order: aao returns the
        /// reference stored at slot 368 at the moment of the call, so two calls separated by a
        /// write to that slot can return different strings.
        /// </summary>
        public static System.String aao() {
            return hpc[368] ?? hpd(368, 4352, 0);
        }
        /// <summary>
        /// The element is read once per call: ?? keeps the value it tested and returns that same
        /// value, so a write to slot 369 from another thread between the test and the return cannot
        /// make aaP return a different reference than the one it checked.
        /// </summary>
        public static System.String aaP() {
            return hpc[369] ?? hpd(369, 4352, 0);
        }
        public static System.String aap() {
            return hpc[370] ?? hpd(370, 4352, 0);
        }
        /// <summary>
        /// Reading a reference-type array element is atomic in .NET, so if another thread replaces
        /// the string at slot 371, aaQ returns either the old or the new reference, never a partly
        /// written one. No lock is taken anywhere in these accessors.
        /// </summary>
        public static System.String aaQ() {
            return hpc[371] ?? hpd(371, 4352, 0);
        }
        public static System.String aaq() {
            return hpc[372] ?? hpd(372, 4352, 0);
        }
        /// <summary>
        /// The accessors return references to immutable strings, so a caller cannot alter the
        /// element at slot 373 through the value aaR returns; what aaR returns changes only if
        /// hpc[373] itself is assigned.
        /// </summary>
        public static System.String aaR() {
            return hpc[373] ?? hpd(373, 4352, 0);
        }
        public static System.String aar() {
            return hpc[374] ?? hpd(374, 4352, 0);
        }
        /// <summary>
        /// aAT and aAt read 375 and 376. Up to zL at 1410 the names appear in case-insensitive
        /// alphabetical order, and where two names differ only in case, the one with the uppercase
        /// letter at the first difference comes first, as here. This only helps to find a name; the
        /// slot number in each body is what decides which element it returns.
        /// </summary>
        public static System.String aAT() {
            return hpc[375] ?? hpd(375, 4352, 0);
        }
        public static System.String aAt() {
            return hpc[376] ?? hpd(376, 4352, 0);
        }
        public static System.String aAy() {
            return hpc[377] ?? hpd(377, 4352, 0);
        }
        /// <summary>
        /// The names jump from aAy to abn, but the slots do not: aAy reads 377 and abn 378. Slots
        /// follow the position of the declaration, not the letters of the name, so a gap in the
        /// name sequence never leaves an unused element in hpc.
        /// </summary>
        public static System.String abn() {
            return hpc[378] ?? hpd(378, 4352, 0);
        }
        public static System.String abu() {
            return hpc[379] ?? hpd(379, 4352, 0);
        }
        public static System.String aby() {
            return hpc[380] ?? hpd(380, 4352, 0);
        }
        /// <summary>
        /// aca at 381 follows aby at 380. The ab names have only three entries, abn, abu and aby at
        /// 378 to 380, before the ac names begin, so the number of slots per letter pair varies
        /// widely and cannot be derived from the alphabet.
        /// </summary>
        public static System.String aca() {
            return hpc[381] ?? hpd(381, 4352, 0);
        }
        public static System.String acB() {
            return hpc[382] ?? hpd(382, 4352, 0);
        }
        public static System.String acb() {
            return hpc[383] ?? hpd(383, 4352, 0);
        }
        public static System.String acC() {
            return hpc[384] ?? hpd(384, 4352, 0);
        }
        public static System.String acc() {
            return hpc[385] ?? hpd(385, 4352, 0);
        }
        public static System.String acd() {
            return hpc[386] ?? hpd(386, 4352, 0);
        }
        public static System.String acf() {
            return hpc[387] ?? hpd(387, 4352, 0);
        }
        /// <summary>
        /// Callers comparing an accessor's result with == get string value equality, because both
        /// operands are typed System.String; ack() == acl() compares characters, whether or not
        /// slots 388 and 390 share one instance.
        /// </summary>
        public static System.String ack() {
            return hpc[388] ?? hpd(388, 4352, 0);
        }
        public static System.String acL() {
            return hpc[389] ?? hpd(389, 4352, 0);
        }
        public static System.String acl() {
            return hpc[390] ?? hpd(390, 4352, 0);
        }
        public static System.String acM() {
            return hpc[391] ?? hpd(391, 4352, 0);
        }
        /// <summary>
        /// aCN, aCn, acN and acn spell the same letters in every case combination and read 392,
        /// 393, 394 and 395. A call that mixes up two of them compiles and returns another of these
        /// four elements; only the exact spelling selects the intended one.
        /// </summary>
        public static System.String aCN() {
            return hpc[392] ?? hpd(392, 4352, 0);
        }
        public static System.String aCn() {
            return hpc[393] ?? hpd(393, 4352, 0);
        }
        public static System.String acN() {
            return hpc[394] ?? hpd(394, 4352, 0);
        }
        public static System.String acn() {
            return hpc[395] ?? hpd(395, 4352, 0);
        }
        public static System.String aCO() {
            return hpc[396] ?? hpd(396, 4352, 0);
        }
        public static System.String aCo() {
            return hpc[397] ?? hpd(397, 4352, 0);
        }
        public static System.String acO() {
            return hpc[398] ?? hpd(398, 4352, 0);
        }
        public static System.String aco() {
            return hpc[399] ?? hpd(399, 4352, 0);
        }
        public static System.String aCP() {
            return hpc[400] ?? hpd(400, 4352, 0);
        }
        public static System.String aCp() {
            return hpc[401] ?? hpd(401, 4352, 0);
        }
        public static System.String acP() {
            return hpc[402] ?? hpd(402, 4352, 0);
        }
        public static System.String acp() {
            return hpc[403] ?? hpd(403, 4352, 0);
        }
        public static System.String aCQ() {
            return hpc[404] ?? hpd(404, 4352, 0);
        }
        public static System.String aCq() {
            return hpc[405] ?? hpd(405, 4352, 0);
        }
        /// <summary>
        /// Each accessor is a method, not a property, so a call site needs the parentheses: acQ()
        /// yields the element at 406, while acQ without them is a method group that can be passed
        /// where a Func&lt;System.String&gt; is expected and is read only when invoked.
        /// </summary>
        public static System.String acQ() {
            return hpc[406] ?? hpd(406, 4352, 0);
        }
        public static System.String acq() {
            return hpc[407] ?? hpd(407, 4352, 0);
        }
        public static System.String aCR() {
            return hpc[408] ?? hpd(408, 4352, 0);
        }
        public static System.String aCr() {
            return hpc[409] ?? hpd(409, 4352, 0);
        }
        public static System.String acr() {
            return hpc[410] ?? hpd(410, 4352, 0);
        }
        public static System.String aCS() {
            return hpc[411] ?? hpd(411, 4352, 0);
        }
        public static System.String aCs() {
            return hpc[412] ?? hpd(412, 4352, 0);
        }
        public static System.String acS() {
            return hpc[413] ?? hpd(413, 4352, 0);
        }
        public static System.String acs() {
            return hpc[414] ?? hpd(414, 4352, 0);
        }
        public static System.String aCT() {
            return hpc[415] ?? hpd(415, 4352, 0);
        }
        public static System.String aCt() {
            return hpc[416] ?? hpd(416, 4352, 0);
        }
        public static System.String acT() {
            return hpc[417] ?? hpd(417, 4352, 0);
        }
        /// <summary>
        /// act reads slot 418 and, like ask, all, go or so further down, is an ordinary identifier
        /// that happens to be an English word; only reserved keywords need the @ prefix, and none
        /// of these is one.
        /// </summary>
        public static System.String act() {
            return hpc[418] ?? hpd(418, 4352, 0);
        }
        public static System.String aCU() {
            return hpc[419] ?? hpd(419, 4352, 0);
        }
        public static System.String aCu() {
            return hpc[420] ?? hpd(420, 4352, 0);
        }
        public static System.String acU() {
            return hpc[421] ?? hpd(421, 4352, 0);
        }
        public static System.String acu() {
            return hpc[422] ?? hpd(422, 4352, 0);
        }
        public static System.String aCV() {
            return hpc[423] ?? hpd(423, 4352, 0);
        }
        public static System.String aCv() {
            return hpc[424] ?? hpd(424, 4352, 0);
        }
        public static System.String acV() {
            return hpc[425] ?? hpd(425, 4352, 0);
        }
        /// <summary>
        /// The fallback is an ordinary method call: if hpd throws while handling slot 426, the
        /// exception passes straight out of acv to its caller, since nothing in the accessor
        /// catches it.
        /// </summary>
        public static System.String acv() {
            return hpc[426] ?? hpd(426, 4352, 0);
        }
        public static System.String aCW() {
            return hpc[427] ?? hpd(427, 4352, 0);
        }
        public static System.String aCw() {
            return hpc[428] ?? hpd(428, 4352, 0);
        }
        public static System.String acW() {
            return hpc[429] ?? hpd(429, 4352, 0);
        }
        public static System.String acw() {
            return hpc[430] ?? hpd(430, 4352, 0);
        }
        public static System.String aCX() {
            return hpc[431] ?? hpd(431, 4352, 0);
        }
        public static System.String aCx() {
            return hpc[432] ?? hpd(432, 4352, 0);
        }
        public static System.String acX() {
            return hpc[433] ?? hpd(433, 4352, 0);
        }
        public static System.String acx() {
            return hpc[434] ?? hpd(434, 4352, 0);
        }
        /// <summary>
        /// aCY, aCy, acY and acy take 435 to 438, and aCZ, acZ and acz follow at 439 to 441 without
        /// an aCz. A three-name group occupies three slots and a four-name group four, so the next
        /// group always starts right after the last member of the previous one.
        /// </summary>
        public static System.String aCY() {
            return hpc[435] ?? hpd(435, 4352, 0);
        }
        public static System.String aCy() {
            return hpc[436] ?? hpd(436, 4352, 0);
        }
        public static System.String acY() {
            return hpc[437] ?? hpd(437, 4352, 0);
        }
        public static System.String acy() {
            return hpc[438] ?? hpd(438, 4352, 0);
        }
        public static System.String aCZ() {
            return hpc[439] ?? hpd(439, 4352, 0);
        }
        public static System.String acZ() {
            return hpc[440] ?? hpd(440, 4352, 0);
        }
        public static System.String acz() {
            return hpc[441] ?? hpd(441, 4352, 0);
        }
        /// <summary>
        /// aDA opens the aD names at 442, followed by aDa, adA and ada at 443 to 445, the same
        /// four-way case pattern as the aC group. Each of the four reads only its own element, so
        /// two of them return different strings once their slots hold different values.
        /// </summary>
        public static System.String aDA() {
            return hpc[442] ?? hpd(442, 4352, 0);
        }
        public static System.String aDa() {
            return hpc[443] ?? hpd(443, 4352, 0);
        }
        public static System.String adA() {
            return hpc[444] ?? hpd(444, 4352, 0);
        }
        public static System.String ada() {
            return hpc[445] ?? hpd(445, 4352, 0);
        }
        public static System.String aDB() {
            return hpc[446] ?? hpd(446, 4352, 0);
        }
        public static System.String aDb() {
            return hpc[447] ?? hpd(447, 4352, 0);
        }
        public static System.String adB() {
            return hpc[448] ?? hpd(448, 4352, 0);
        }
        public static System.String adb() {
            return hpc[449] ?? hpd(449, 4352, 0);
        }
        /// <summary>
        /// No aDc is declared between aDC at 450 and adC at 451. Where a case variant does not
        /// exist, the next declared name simply takes the next slot, so groups vary from one to
        /// four names without leaving holes in the table.
        /// </summary>
        public static System.String aDC() {
            return hpc[450] ?? hpd(450, 4352, 0);
        }
        public static System.String adC() {
            return hpc[451] ?? hpd(451, 4352, 0);
        }
        public static System.String adc() {
            return hpc[452] ?? hpd(452, 4352, 0);
        }
        public static System.String aDD() {
            return hpc[453] ?? hpd(453, 4352, 0);
        }
        public static System.String adD() {
            return hpc[454] ?? hpd(454, 4352, 0);
        }
        public static System.String adE() {
            return hpc[455] ?? hpd(455, 4352, 0);
        }
        public static System.String ade() {
            return hpc[456] ?? hpd(456, 4352, 0);
        }
        public static System.String aDF() {
            return hpc[457] ?? hpd(457, 4352, 0);
        }
        public static System.String adF() {
            return hpc[458] ?? hpd(458, 4352, 0);
        }
        public static System.String adf() {
            return hpc[459] ?? hpd(459, 4352, 0);
        }
        public static System.String aDg() {
            return hpc[460] ?? hpd(460, 4352, 0);
        }
        /// <summary>
        /// aDg at 460 precedes adG at 461 although their capitals sit in different places: at the
        /// first letter where they differ, D against d, the uppercase one comes first, and the
        /// later g against G does not matter.
        /// </summary>
        public static System.String adG() {
            return hpc[461] ?? hpd(461, 4352, 0);
        }
        public static System.String adg() {
            return hpc[462] ?? hpd(462, 4352, 0);
        }
        public static System.String aDH() {
            return hpc[463] ?? hpd(463, 4352, 0);
        }
        public static System.String aDh() {
            return hpc[464] ?? hpd(464, 4352, 0);
        }
        public static System.String adH() {
            return hpc[465] ?? hpd(465, 4352, 0);
        }
        public static System.String adh() {
            return hpc[466] ?? hpd(466, 4352, 0);
        }
        public static System.String aDI() {
            return hpc[467] ?? hpd(467, 4352, 0);
        }
        public static System.String aDi() {
            return hpc[468] ?? hpd(468, 4352, 0);
        }
        public static System.String aDJ() {
            return hpc[469] ?? hpd(469, 4352, 0);
        }
        public static System.String aDj() {
            return hpc[470] ?? hpd(470, 4352, 0);
        }
        public static System.String aDK() {
            return hpc[471] ?? hpd(471, 4352, 0);
        }
        public static System.String aDk() {
            return hpc[472] ?? hpd(472, 4352, 0);
        }
        public static System.String aDL() {
            return hpc[473] ?? hpd(473, 4352, 0);
        }
        public static System.String aDl() {
            return hpc[474] ?? hpd(474, 4352, 0);
        }
        public static System.String aDM() {
            return hpc[475] ?? hpd(475, 4352, 0);
        }
        public static System.String aDm() {
            return hpc[476] ?? hpd(476, 4352, 0);
        }
        public static System.String aDN() {
            return hpc[477] ?? hpd(477, 4352, 0);
        }
        /// <summary>
        /// The names go from aDN at 477 straight to aDV at 478, skipping aDO to aDU, while the
        /// slots continue by one. An accessor inserted between them would need an unused slot
        /// number rather than 478, which aDV already reads, or two names would return the same
        /// element.
        /// </summary>
        public static System.String aDV() {
            return hpc[478] ?? hpd(478, 4352, 0);
        }
        public static System.String aDv() {
            return hpc[479] ?? hpd(479, 4352, 0);
        }
        public static System.String aDW() {
            return hpc[480] ?? hpd(480, 4352, 0);
        }
        public static System.String aDw() {
            return hpc[481] ?? hpd(481, 4352, 0);
        }
        public static System.String aDX() {
            return hpc[482] ?? hpd(482, 4352, 0);
        }
        public static System.String aDx() {
            return hpc[483] ?? hpd(483, 4352, 0);
        }
        public static System.String aDY() {
            return hpc[484] ?? hpd(484, 4352, 0);
        }
        public static System.String aDy() {
            return hpc[485] ?? hpd(485, 4352, 0);
        }
        public static System.String aDZ() {
            return hpc[486] ?? hpd(486, 4352, 0);
        }
        public static System.String aDz() {
            return hpc[487] ?? hpd(487, 4352, 0);
        }
        public static System.String aeA() {
            return hpc[488] ?? hpd(488, 4352, 0);
        }
        public static System.String aea() {
            return hpc[489] ?? hpd(489, 4352, 0);
        }
        public static System.String aeB() {
            return hpc[490] ?? hpd(490, 4352, 0);
        }
        public static System.String aeb() {
            return hpc[491] ?? hpd(491, 4352, 0);
        }
        public static System.String aeC() {
            return hpc[492] ?? hpd(492, 4352, 0);
        }
        public static System.String aec() {
            return hpc[493] ?? hpd(493, 4352, 0);
        }
        public static System.String aeD() {
            return hpc[494] ?? hpd(494, 4352, 0);
        }
        public static System.String aed() {
            return hpc[495] ?? hpd(495, 4352, 0);
        }
        public static System.String aeE() {
            return hpc[496] ?? hpd(496, 4352, 0);
        }
        public static System.String aee() {
            return hpc[497] ?? hpd(497, 4352, 0);
        }
        /// <summary>
        /// aEF at 498 follows aee at 497: in case-insensitive order aee sorts before aef, so the
        /// capitals in aEF do not move it ahead. aeF and aef follow at 499 and 500, in the usual
        /// uppercase-first order for that spelling.
        /// </summary>
        public static System.String aEF() {
            return hpc[498] ?? hpd(498, 4352, 0);
        }
        public static System.String aeF() {
            return hpc[499] ?? hpd(499, 4352, 0);
        }
        public static System.String aef() {
            return hpc[500] ?? hpd(500, 4352, 0);
        }
        public static System.String aeG() {
            return hpc[501] ?? hpd(501, 4352, 0);
        }
        public static System.String aeg() {
            return hpc[502] ?? hpd(502, 4352, 0);
        }
        public static System.String aeH() {
            return hpc[503] ?? hpd(503, 4352, 0);
        }
        public static System.String aeh() {
            return hpc[504] ?? hpd(504, 4352, 0);
        }
        public static System.String aeI() {
            return hpc[505] ?? hpd(505, 4352, 0);
        }
        public static System.String aei() {
            return hpc[506] ?? hpd(506, 4352, 0);
        }
        public static System.String aeJ() {
            return hpc[507] ?? hpd(507, 4352, 0);
        }
        public static System.String aej() {
            return hpc[508] ?? hpd(508, 4352, 0);
        }
        public static System.String aeK() {
            return hpc[509] ?? hpd(509, 4352, 0);
        }
        public static System.String aeo() {
            return hpc[510] ?? hpd(510, 4352, 0);
        }
        /// <summary>
        /// Between aeK at 509 and aeo at 510 the names skip aeL to aen entirely, and aEp then takes
        /// 511. Counting still works across such a jump: aEp has 156 accessors above it, and 355 +
        /// 156 = 511.
        /// </summary>
        public static System.String aEp() {
            return hpc[511] ?? hpd(511, 4352, 0);
        }
        public static System.String aeP() {
            return hpc[512] ?? hpd(512, 4352, 0);
        }
        public static System.String aep() {
            return hpc[513] ?? hpd(513, 4352, 0);
        }
        public static System.String aEQ() {
            return hpc[514] ?? hpd(514, 4352, 0);
        }
        public static System.String aEq() {
            return hpc[515] ?? hpd(515, 4352, 0);
        }
        public static System.String aeQ() {
            return hpc[516] ?? hpd(516, 4352, 0);
        }
        public static System.String aeq() {
            return hpc[517] ?? hpd(517, 4352, 0);
        }
        public static System.String aER() {
            return hpc[518] ?? hpd(518, 4352, 0);
        }
        public static System.String aEr() {
            return hpc[519] ?? hpd(519, 4352, 0);
        }
        public static System.String aeR() {
            return hpc[520] ?? hpd(520, 4352, 0);
        }
        public static System.String aer() {
            return hpc[521] ?? hpd(521, 4352, 0);
        }
        public static System.String aES() {
            return hpc[522] ?? hpd(522, 4352, 0);
        }
        public static System.String aEs() {
            return hpc[523] ?? hpd(523, 4352, 0);
        }
        public static System.String aeS() {
            return hpc[524] ?? hpd(524, 4352, 0);
        }
        public static System.String aes() {
            return hpc[525] ?? hpd(525, 4352, 0);
        }
        public static System.String aET() {
            return hpc[526] ?? hpd(526, 4352, 0);
        }
        public static System.String aEt() {
            return hpc[527] ?? hpd(527, 4352, 0);
        }
        public static System.String aeT() {
            return hpc[528] ?? hpd(528, 4352, 0);
        }
        public static System.String aet() {
            return hpc[529] ?? hpd(529, 4352, 0);
        }
        public static System.String aEU() {
            return hpc[530] ?? hpd(530, 4352, 0);
        }
        public static System.String aEu() {
            return hpc[531] ?? hpd(531, 4352, 0);
        }
        public static System.String aeU() {
            return hpc[532] ?? hpd(532, 4352, 0);
        }
        public static System.String aeu() {
            return hpc[533] ?? hpd(533, 4352, 0);
        }
        public static System.String aEV() {
            return hpc[534] ?? hpd(534, 4352, 0);
        }
        public static System.String aEv() {
            return hpc[535] ?? hpd(535, 4352, 0);
        }
        public static System.String aeV() {
            return hpc[536] ?? hpd(536, 4352, 0);
        }
        public static System.String aev() {
            return hpc[537] ?? hpd(537, 4352, 0);
        }
        public static System.String aEW() {
            return hpc[538] ?? hpd(538, 4352, 0);
        }
        public static System.String aEw() {
            return hpc[539] ?? hpd(539, 4352, 0);
        }
        public static System.String aeW() {
            return hpc[540] ?? hpd(540, 4352, 0);
        }
        public static System.String aew() {
            return hpc[541] ?? hpd(541, 4352, 0);
        }
        public static System.String aEX() {
            return hpc[542] ?? hpd(542, 4352, 0);
        }
        public static System.String aEx() {
            return hpc[543] ?? hpd(543, 4352, 0);
        }
        public static System.String aeX() {
            return hpc[544] ?? hpd(544, 4352, 0);
        }
        public static System.String aex() {
            return hpc[545] ?? hpd(545, 4352, 0);
        }
        public static System.String aEY() {
            return hpc[546] ?? hpd(546, 4352, 0);
        }
        public static System.String aEy() {
            return hpc[547] ?? hpd(547, 4352, 0);
        }
        public static System.String aeY() {
            return hpc[548] ?? hpd(548, 4352, 0);
        }
        public static System.String aey() {
            return hpc[549] ?? hpd(549, 4352, 0);
        }
        public static System.String aEZ() {
            return hpc[550] ?? hpd(550, 4352, 0);
        }
        public static System.String aEz() {
            return hpc[551] ?? hpd(551, 4352, 0);
        }
        public static System.String aeZ() {
            return hpc[552] ?? hpd(552, 4352, 0);
        }
        public static System.String aez() {
            return hpc[553] ?? hpd(553, 4352, 0);
        }
        public static System.String aFA() {
            return hpc[554] ?? hpd(554, 4352, 0);
        }
        public static System.String aFa() {
            return hpc[555] ?? hpd(555, 4352, 0);
        }
        /// <summary>
        /// When stepping through afA in a debugger, the watch value hpc[556] shows what the call
        /// will return, because a non-null element is returned unchanged; only a null there means
        /// the result comes from hpd.
        /// </summary>
        public static System.String afA() {
            return hpc[556] ?? hpd(556, 4352, 0);
        }
        public static System.String afa() {
            return hpc[557] ?? hpd(557, 4352, 0);
        }
        public static System.String aFB() {
            return hpc[558] ?? hpd(558, 4352, 0);
        }
        public static System.String aFb() {
            return hpc[559] ?? hpd(559, 4352, 0);
        }
        public static System.String afB() {
            return hpc[560] ?? hpd(560, 4352, 0);
        }
        public static System.String afb() {
            return hpc[561] ?? hpd(561, 4352, 0);
        }
        public static System.String aFC() {
            return hpc[562] ?? hpd(562, 4352, 0);
        }
        public static System.String aFc() {
            return hpc[563] ?? hpd(563, 4352, 0);
        }
        public static System.String afC() {
            return hpc[564] ?? hpd(564, 4352, 0);
        }
        public static System.String afc() {
            return hpc[565] ?? hpd(565, 4352, 0);
        }
        public static System.String aFD() {
            return hpc[566] ?? hpd(566, 4352, 0);
        }
        public static System.String aFd() {
            return hpc[567] ?? hpd(567, 4352, 0);
        }
        public static System.String afD() {
            return hpc[568] ?? hpd(568, 4352, 0);
        }
        public static System.String afd() {
            return hpc[569] ?? hpd(569, 4352, 0);
        }
        public static System.String aFE() {
            return hpc[570] ?? hpd(570, 4352, 0);
        }
        public static System.String afE() {
            return hpc[571] ?? hpd(571, 4352, 0);
        }
        public static System.String afe() {
            return hpc[572] ?? hpd(572, 4352, 0);
        }
        public static System.String afF() {
            return hpc[573] ?? hpd(573, 4352, 0);
        }
        public static System.String aff() {
            return hpc[574] ?? hpd(574, 4352, 0);
        }
        public static System.String afG() {
            return hpc[575] ?? hpd(575, 4352, 0);
        }
        public static System.String afg() {
            return hpc[576] ?? hpd(576, 4352, 0);
        }
        public static System.String afH() {
            return hpc[577] ?? hpd(577, 4352, 0);
        }
        public static System.String afh() {
            return hpc[578] ?? hpd(578, 4352, 0);
        }
        public static System.String afJ() {
            return hpc[579] ?? hpd(579, 4352, 0);
        }
        public static System.String afj() {
            return hpc[580] ?? hpd(580, 4352, 0);
        }
        public static System.String afK() {
            return hpc[581] ?? hpd(581, 4352, 0);
        }
        public static System.String afk() {
            return hpc[582] ?? hpd(582, 4352, 0);
        }
        public static System.String afL() {
            return hpc[583] ?? hpd(583, 4352, 0);
        }
        public static System.String afl() {
            return hpc[584] ?? hpd(584, 4352, 0);
        }
        public static System.String afM() {
            return hpc[585] ?? hpd(585, 4352, 0);
        }
        public static System.String afm() {
            return hpc[586] ?? hpd(586, 4352, 0);
        }
        public static System.String aFn() {
            return hpc[587] ?? hpd(587, 4352, 0);
        }
        public static System.String afN() {
            return hpc[588] ?? hpd(588, 4352, 0);
        }
        public static System.String afn() {
            return hpc[589] ?? hpd(589, 4352, 0);
        }
        public static System.String afO() {
            return hpc[590] ?? hpd(590, 4352, 0);
        }
        public static System.String afo() {
            return hpc[591] ?? hpd(591, 4352, 0);
        }
        public static System.String afP() {
            return hpc[592] ?? hpd(592, 4352, 0);
        }
        public static System.String aFY() {
            return hpc[593] ?? hpd(593, 4352, 0);
        }
        public static System.String aFy() {
            return hpc[594] ?? hpd(594, 4352, 0);
        }
        public static System.String aFZ() {
            return hpc[595] ?? hpd(595, 4352, 0);
        }
        public static System.String aFz() {
            return hpc[596] ?? hpd(596, 4352, 0);
        }
        /// <summary>
        /// aGW, aHs and aIb stand alone at 597, 598 and 599, between the aF names and the aI group.
        /// A lone name is declared exactly like a member of a case group and returns only its own
        /// element; it is tied to its neighbours only by slot numbers one apart.
        /// </summary>
        public static System.String aGW() {
            return hpc[597] ?? hpd(597, 4352, 0);
        }
        public static System.String aHs() {
            return hpc[598] ?? hpd(598, 4352, 0);
        }
        public static System.String aIb() {
            return hpc[599] ?? hpd(599, 4352, 0);
        }
        /// <summary>
        /// aIC, aIc, aiC and aic take 600 to 603, and the ai names continue to aih at 622. aIH at
        /// 620 has no aIh after it, so aiH follows directly at 621.
        /// </summary>
        public static System.String aIC() {
            return hpc[600] ?? hpd(600, 4352, 0);
        }
        public static System.String aIc() {
            return hpc[601] ?? hpd(601, 4352, 0);
        }
        public static System.String aiC() {
            return hpc[602] ?? hpd(602, 4352, 0);
        }
        public static System.String aic() {
            return hpc[603] ?? hpd(603, 4352, 0);
        }
        public static System.String aID() {
            return hpc[604] ?? hpd(604, 4352, 0);
        }
        public static System.String aId() {
            return hpc[605] ?? hpd(605, 4352, 0);
        }
        public static System.String aiD() {
            return hpc[606] ?? hpd(606, 4352, 0);
        }
        public static System.String aid() {
            return hpc[607] ?? hpd(607, 4352, 0);
        }
        public static System.String aIE() {
            return hpc[608] ?? hpd(608, 4352, 0);
        }
        public static System.String aIe() {
            return hpc[609] ?? hpd(609, 4352, 0);
        }
        public static System.String aiE() {
            return hpc[610] ?? hpd(610, 4352, 0);
        }
        public static System.String aie() {
            return hpc[611] ?? hpd(611, 4352, 0);
        }
        public static System.String aIF() {
            return hpc[612] ?? hpd(612, 4352, 0);
        }
        public static System.String aIf() {
            return hpc[613] ?? hpd(613, 4352, 0);
        }
        public static System.String aiF() {
            return hpc[614] ?? hpd(614, 4352, 0);
        }
        public static System.String aif() {
            return hpc[615] ?? hpd(615, 4352, 0);
        }
        public static System.String aIG() {
            return hpc[616] ?? hpd(616, 4352, 0);
        }
        public static System.String aIg() {
            return hpc[617] ?? hpd(617, 4352, 0);
        }
        public static System.String aiG() {
            return hpc[618] ?? hpd(618, 4352, 0);
        }
        public static System.String aig() {
            return hpc[619] ?? hpd(619, 4352, 0);
        }
        public static System.String aIH() {
            return hpc[620] ?? hpd(620, 4352, 0);
        }
        public static System.String aiH() {
            return hpc[621] ?? hpd(621, 4352, 0);
        }
        public static System.String aih() {
            return hpc[622] ?? hpd(622, 4352, 0);
        }
        public static System.String aiI() {
            return hpc[623] ?? hpd(623, 4352, 0);
        }
        public static System.String aii() {
            return hpc[624] ?? hpd(624, 4352, 0);
        }
        public static System.String aiJ() {
            return hpc[625] ?? hpd(625, 4352, 0);
        }
        public static System.String aij() {
            return hpc[626] ?? hpd(626, 4352, 0);
        }
        public static System.String aiK() {
            return hpc[627] ?? hpd(627, 4352, 0);
        }
        public static System.String aik() {
            return hpc[628] ?? hpd(628, 4352, 0);
        }
        public static System.String aiL() {
            return hpc[629] ?? hpd(629, 4352, 0);
        }
        public static System.String ail() {
            return hpc[630] ?? hpd(630, 4352, 0);
        }
        public static System.String akn() {
            return hpc[631] ?? hpd(631, 4352, 0);
        }
        /// <summary>
        /// akn at 631 is the only ak name; alA follows at 632 and opens the al spellings, which run
        /// to alR at 681 and continue with aLS to aLz up to 697, all still in case-insensitive
        /// order.
        /// </summary>
        public static System.String alA() {
            return hpc[632] ?? hpd(632, 4352, 0);
        }
        public static System.String ala() {
            return hpc[633] ?? hpd(633, 4352, 0);
        }
        public static System.String alB() {
            return hpc[634] ?? hpd(634, 4352, 0);
        }
        public static System.String alb() {
            return hpc[635] ?? hpd(635, 4352, 0);
        }
        public static System.String alC() {
            return hpc[636] ?? hpd(636, 4352, 0);
        }
        public static System.String alc() {
            return hpc[637] ?? hpd(637, 4352, 0);
        }
        public static System.String alD() {
            return hpc[638] ?? hpd(638, 4352, 0);
        }
        public static System.String ald() {
            return hpc[639] ?? hpd(639, 4352, 0);
        }
        public static System.String alE() {
            return hpc[640] ?? hpd(640, 4352, 0);
        }
        public static System.String ale() {
            return hpc[641] ?? hpd(641, 4352, 0);
        }
        public static System.String alF() {
            return hpc[642] ?? hpd(642, 4352, 0);
        }
        public static System.String alf() {
            return hpc[643] ?? hpd(643, 4352, 0);
        }
        public static System.String alG() {
            return hpc[644] ?? hpd(644, 4352, 0);
        }
        public static System.String alg() {
            return hpc[645] ?? hpd(645, 4352, 0);
        }
        public static System.String alH() {
            return hpc[646] ?? hpd(646, 4352, 0);
        }
        public static System.String alh() {
            return hpc[647] ?? hpd(647, 4352, 0);
        }
        public static System.String aLI() {
            return hpc[648] ?? hpd(648, 4352, 0);
        }
        public static System.String aLi() {
            return hpc[649] ?? hpd(649, 4352, 0);
        }
        public static System.String alI() {
            return hpc[650] ?? hpd(650, 4352, 0);
        }
        public static System.String ali() {
            return hpc[651] ?? hpd(651, 4352, 0);
        }
        public static System.String alJ() {
            return hpc[652] ?? hpd(652, 4352, 0);
        }
        public static System.String alj() {
            return hpc[653] ?? hpd(653, 4352, 0);
        }
        public static System.String alK() {
            return hpc[654] ?? hpd(654, 4352, 0);
        }
        public static System.String alk() {
            return hpc[655] ?? hpd(655, 4352, 0);
        }
        public static System.String aLl() {
            return hpc[656] ?? hpd(656, 4352, 0);
        }
        public static System.String alL() {
            return hpc[657] ?? hpd(657, 4352, 0);
        }
        /// <summary>
        /// all reads 658, the third of aLl, alL and all at 656 to 658. A reflection lookup by name
        /// with BindingFlags.IgnoreCase would match all three methods and throw
        /// AmbiguousMatchException, so name-based lookups here must match case exactly.
        /// </summary>
        public static System.String all() {
            return hpc[658] ?? hpd(658, 4352, 0);
        }
        public static System.String aLM() {
            return hpc[659] ?? hpd(659, 4352, 0);
        }
        public static System.String aLm() {
            return hpc[660] ?? hpd(660, 4352, 0);
        }
        public static System.String alM() {
            return hpc[661] ?? hpd(661, 4352, 0);
        }
        public static System.String alm() {
            return hpc[662] ?? hpd(662, 4352, 0);
        }
        public static System.String aLN() {
            return hpc[663] ?? hpd(663, 4352, 0);
        }
        public static System.String aLn() {
            return hpc[664] ?? hpd(664, 4352, 0);
        }
        public static System.String alN() {
            return hpc[665] ?? hpd(665, 4352, 0);
        }
        public static System.String aln() {
            return hpc[666] ?? hpd(666, 4352, 0);
        }
        public static System.String aLO() {
            return hpc[667] ?? hpd(667, 4352, 0);
        }
        public static System.String aLo() {
            return hpc[668] ?? hpd(668, 4352, 0);
        }
        public static System.String alO() {
            return hpc[669] ?? hpd(669, 4352, 0);
        }
        public static System.String alo() {
            return hpc[670] ?? hpd(670, 4352, 0);
        }
        public static System.String aLP() {
            return hpc[671] ?? hpd(671, 4352, 0);
        }
        public static System.String aLp() {
            return hpc[672] ?? hpd(672, 4352, 0);
        }
        public static System.String alP() {
            return hpc[673] ?? hpd(673, 4352, 0);
        }
        public static System.String alp() {
            return hpc[674] ?? hpd(674, 4352, 0);
        }
        public static System.String aLQ() {
            return hpc[675] ?? hpd(675, 4352, 0);
        }
        public static System.String aLq() {
            return hpc[676] ?? hpd(676, 4352, 0);
        }
        public static System.String alQ() {
            return hpc[677] ?? hpd(677, 4352, 0);
        }
        public static System.String alq() {
            return hpc[678] ?? hpd(678, 4352, 0);
        }
        public static System.String aLR() {
            return hpc[679] ?? hpd(679, 4352, 0);
        }
        public static System.String aLr() {
            return hpc[680] ?? hpd(680, 4352, 0);
        }
        public static System.String alR() {
            return hpc[681] ?? hpd(681, 4352, 0);
        }
        public static System.String aLS() {
            return hpc[682] ?? hpd(682, 4352, 0);
        }
        public static System.String aLs() {
            return hpc[683] ?? hpd(683, 4352, 0);
        }
        public static System.String aLT() {
            return hpc[684] ?? hpd(684, 4352, 0);
        }
        public static System.String aLt() {
            return hpc[685] ?? hpd(685, 4352, 0);
        }
        public static System.String aLU() {
            return hpc[686] ?? hpd(686, 4352, 0);
        }
        public static System.String aLu() {
            return hpc[687] ?? hpd(687, 4352, 0);
        }
        public static System.String aLV() {
            return hpc[688] ?? hpd(688, 4352, 0);
        }
        public static System.String aLv() {
            return hpc[689] ?? hpd(689, 4352, 0);
        }
        public static System.String aLW() {
            return hpc[690] ?? hpd(690, 4352, 0);
        }
        public static System.String aLw() {
            return hpc[691] ?? hpd(691, 4352, 0);
        }
        public static System.String aLX() {
            return hpc[692] ?? hpd(692, 4352, 0);
        }
        public static System.String aLx() {
            return hpc[693] ?? hpd(693, 4352, 0);
        }
        public static System.String aLY() {
            return hpc[694] ?? hpd(694, 4352, 0);
        }
        public static System.String aLy() {
            return hpc[695] ?? hpd(695, 4352, 0);
        }
        public static System.String aLZ() {
            return hpc[696] ?? hpd(696, 4352, 0);
        }
        public static System.String aLz() {
            return hpc[697] ?? hpd(697, 4352, 0);
        }
        /// <summary>
        /// aMa at 698 is a lone capital-M name between aLz at 697 and amA at 699; under
        /// case-insensitive order the ama spellings come next, and the am names then continue to
        /// amz at 725.
        /// </summary>
        public static System.String aMa() {
            return hpc[698] ?? hpd(698, 4352, 0);
        }
        public static System.String amA() {
            return hpc[699] ?? hpd(699, 4352, 0);
        }
        public static System.String ama() {
            return hpc[700] ?? hpd(700, 4352, 0);
        }
        public static System.String amB() {
            return hpc[701] ?? hpd(701, 4352, 0);
        }
        public static System.String amb() {
            return hpc[702] ?? hpd(702, 4352, 0);
        }
        public static System.String amC() {
            return hpc[703] ?? hpd(703, 4352, 0);
        }
        public static System.String amc() {
            return hpc[704] ?? hpd(704, 4352, 0);
        }
        public static System.String amD() {
            return hpc[705] ?? hpd(705, 4352, 0);
        }
        /// <summary>
        /// amD at 705 is followed by amt at 706, skipping the names amE to ams; the slots are
        /// contiguous, so amt is simply the next element in hpc.
        /// </summary>
        public static System.String amt() {
            return hpc[706] ?? hpd(706, 4352, 0);
        }
        public static System.String amU() {
            return hpc[707] ?? hpd(707, 4352, 0);
        }
        public static System.String amu() {
            return hpc[708] ?? hpd(708, 4352, 0);
        }
        public static System.String amV() {
            return hpc[709] ?? hpd(709, 4352, 0);
        }
        public static System.String amv() {
            return hpc[710] ?? hpd(710, 4352, 0);
        }
        public static System.String aMw() {
            return hpc[711] ?? hpd(711, 4352, 0);
        }
        public static System.String amW() {
            return hpc[712] ?? hpd(712, 4352, 0);
        }
        public static System.String amw() {
            return hpc[713] ?? hpd(713, 4352, 0);
        }
        public static System.String aMX() {
            return hpc[714] ?? hpd(714, 4352, 0);
        }
        public static System.String aMx() {
            return hpc[715] ?? hpd(715, 4352, 0);
        }
        public static System.String amX() {
            return hpc[716] ?? hpd(716, 4352, 0);
        }
        public static System.String amx() {
            return hpc[717] ?? hpd(717, 4352, 0);
        }
        public static System.String aMY() {
            return hpc[718] ?? hpd(718, 4352, 0);
        }
        public static System.String aMy() {
            return hpc[719] ?? hpd(719, 4352, 0);
        }
        public static System.String amY() {
            return hpc[720] ?? hpd(720, 4352, 0);
        }
        public static System.String amy() {
            return hpc[721] ?? hpd(721, 4352, 0);
        }
        public static System.String aMZ() {
            return hpc[722] ?? hpd(722, 4352, 0);
        }
        public static System.String aMz() {
            return hpc[723] ?? hpd(723, 4352, 0);
        }
        public static System.String amZ() {
            return hpc[724] ?? hpd(724, 4352, 0);
        }
        public static System.String amz() {
            return hpc[725] ?? hpd(725, 4352, 0);
        }
        public static System.String aNA() {
            return hpc[726] ?? hpd(726, 4352, 0);
        }
        public static System.String aNa() {
            return hpc[727] ?? hpd(727, 4352, 0);
        }
        public static System.String aNB() {
            return hpc[728] ?? hpd(728, 4352, 0);
        }
        public static System.String aNb() {
            return hpc[729] ?? hpd(729, 4352, 0);
        }
        public static System.String aNC() {
            return hpc[730] ?? hpd(730, 4352, 0);
        }
        public static System.String aNc() {
            return hpc[731] ?? hpd(731, 4352, 0);
        }
        public static System.String aND() {
            return hpc[732] ?? hpd(732, 4352, 0);
        }
        public static System.String aNd() {
            return hpc[733] ?? hpd(733, 4352, 0);
        }
        public static System.String aNE() {
            return hpc[734] ?? hpd(734, 4352, 0);
        }
        public static System.String aNe() {
            return hpc[735] ?? hpd(735, 4352, 0);
        }
        /// <summary>
        /// anr at 736 is the only an name and sits between aNe at 735 and aPc at 737; with 381
        /// accessors above it, its slot is 355 + 381 = 736.
        /// </summary>
        public static System.String anr() {
            return hpc[736] ?? hpd(736, 4352, 0);
        }
        /// <summary>
        /// aPc at 737 precedes apJ at 738 because pc sorts before pj when case is ignored; the ap
        /// names then continue in case groups up to apY at 760.
        /// </summary>
        public static System.String aPc() {
            return hpc[737] ?? hpd(737, 4352, 0);
        }
        public static System.String apJ() {
            return hpc[738] ?? hpd(738, 4352, 0);
        }
        public static System.String apj() {
            return hpc[739] ?? hpd(739, 4352, 0);
        }
        public static System.String apK() {
            return hpc[740] ?? hpd(740, 4352, 0);
        }
        public static System.String apk() {
            return hpc[741] ?? hpd(741, 4352, 0);
        }
        public static System.String apL() {
            return hpc[742] ?? hpd(742, 4352, 0);
        }
        public static System.String apl() {
            return hpc[743] ?? hpd(743, 4352, 0);
        }
        public static System.String apM() {
            return hpc[744] ?? hpd(744, 4352, 0);
        }
        public static System.String apm() {
            return hpc[745] ?? hpd(745, 4352, 0);
        }
        public static System.String aPN() {
            return hpc[746] ?? hpd(746, 4352, 0);
        }
        public static System.String aPn() {
            return hpc[747] ?? hpd(747, 4352, 0);
        }
        public static System.String apN() {
            return hpc[748] ?? hpd(748, 4352, 0);
        }
        public static System.String apn() {
            return hpc[749] ?? hpd(749, 4352, 0);
        }
        public static System.String apO() {
            return hpc[750] ?? hpd(750, 4352, 0);
        }
        public static System.String apo() {
            return hpc[751] ?? hpd(751, 4352, 0);
        }
        public static System.String apP() {
            return hpc[752] ?? hpd(752, 4352, 0);
        }
        public static System.String apQ() {
            return hpc[753] ?? hpd(753, 4352, 0);
        }
        public static System.String apq() {
            return hpc[754] ?? hpd(754, 4352, 0);
        }
        public static System.String apR() {
            return hpc[755] ?? hpd(755, 4352, 0);
        }
        public static System.String apr() {
            return hpc[756] ?? hpd(756, 4352, 0);
        }
        public static System.String apS() {
            return hpc[757] ?? hpd(757, 4352, 0);
        }
        public static System.String aps() {
            return hpc[758] ?? hpd(758, 4352, 0);
        }
        public static System.String apT() {
            return hpc[759] ?? hpd(759, 4352, 0);
        }
        public static System.String apY() {
            return hpc[760] ?? hpd(760, 4352, 0);
        }
        /// <summary>
        /// Every aQ name, from aQF at 761 to aQW at 794, has an uppercase Q, so each letter pair
        /// here has at most two spellings, such as aQF and aQf at 761 and 762.
        /// </summary>
        public static System.String aQF() {
            return hpc[761] ?? hpd(761, 4352, 0);
        }
        public static System.String aQf() {
            return hpc[762] ?? hpd(762, 4352, 0);
        }
        public static System.String aQG() {
            return hpc[763] ?? hpd(763, 4352, 0);
        }
        public static System.String aQg() {
            return hpc[764] ?? hpd(764, 4352, 0);
        }
        public static System.String aQH() {
            return hpc[765] ?? hpd(765, 4352, 0);
        }
        public static System.String aQh() {
            return hpc[766] ?? hpd(766, 4352, 0);
        }
        public static System.String aQI() {
            return hpc[767] ?? hpd(767, 4352, 0);
        }
        public static System.String aQi() {
            return hpc[768] ?? hpd(768, 4352, 0);
        }
        public static System.String aQJ() {
            return hpc[769] ?? hpd(769, 4352, 0);
        }
        public static System.String aQj() {
            return hpc[770] ?? hpd(770, 4352, 0);
        }
        public static System.String aQK() {
            return hpc[771] ?? hpd(771, 4352, 0);
        }
        public static System.String aQk() {
            return hpc[772] ?? hpd(772, 4352, 0);
        }
        public static System.String aQL() {
            return hpc[773] ?? hpd(773, 4352, 0);
        }
        public static System.String aQl() {
            return hpc[774] ?? hpd(774, 4352, 0);
        }
        public static System.String aQM() {
            return hpc[775] ?? hpd(775, 4352, 0);
        }
        public static System.String aQm() {
            return hpc[776] ?? hpd(776, 4352, 0);
        }
        public static System.String aQN() {
            return hpc[777] ?? hpd(777, 4352, 0);
        }
        public static System.String aQn() {
            return hpc[778] ?? hpd(778, 4352, 0);
        }
        public static System.String aQO() {
            return hpc[779] ?? hpd(779, 4352, 0);
        }
        public static System.String aQo() {
            return hpc[780] ?? hpd(780, 4352, 0);
        }
        public static System.String aQP() {
            return hpc[781] ?? hpd(781, 4352, 0);
        }
        public static System.String aQp() {
            return hpc[782] ?? hpd(782, 4352, 0);
        }
        public static System.String aQQ() {
            return hpc[783] ?? hpd(783, 4352, 0);
        }
        public static System.String aQq() {
            return hpc[784] ?? hpd(784, 4352, 0);
        }
        public static System.String aQR() {
            return hpc[785] ?? hpd(785, 4352, 0);
        }
        public static System.String aQr() {
            return hpc[786] ?? hpd(786, 4352, 0);
        }
        public static System.String aQS() {
            return hpc[787] ?? hpd(787, 4352, 0);
        }
        public static System.String aQT() {
            return hpc[788] ?? hpd(788, 4352, 0);
        }
        public static System.String aQt() {
            return hpc[789] ?? hpd(789, 4352, 0);
        }
        public static System.String aQU() {
            return hpc[790] ?? hpd(790, 4352, 0);
        }
        public static System.String aQu() {
            return hpc[791] ?? hpd(791, 4352, 0);
        }
        public static System.String aQV() {
            return hpc[792] ?? hpd(792, 4352, 0);
        }
        public static System.String aQv() {
            return hpc[793] ?? hpd(793, 4352, 0);
        }
        public static System.String aQW() {
            return hpc[794] ?? hpd(794, 4352, 0);
        }
        /// <summary>
        /// The second and third arguments to hpd, 4352 and 0, are the same in aRQ as in every
        /// accessor here; only the first argument, 795 in this case, varies, so the slot number is
        /// the only value hpd receives that tells one accessor's fallback from another's.
        /// </summary>
        public static System.String aRQ() {
            return hpc[795] ?? hpd(795, 4352, 0);
        }
        public static System.String arv() {
            return hpc[796] ?? hpd(796, 4352, 0);
        }
        public static System.String aRx() {
            return hpc[797] ?? hpd(797, 4352, 0);
        }
        /// <summary>
        /// The as spellings run from asA at 798 to asz at 869, the largest block of case variants
        /// in the table. Inside it aSb at 800 sits between asa and asB, where case-insensitive
        /// order puts it, so the block is not grouped by which letters are capitals.
        /// </summary>
        public static System.String asA() {
            return hpc[798] ?? hpd(798, 4352, 0);
        }
        public static System.String asa() {
            return hpc[799] ?? hpd(799, 4352, 0);
        }
        public static System.String aSb() {
            return hpc[800] ?? hpd(800, 4352, 0);
        }
        public static System.String asB() {
            return hpc[801] ?? hpd(801, 4352, 0);
        }
        public static System.String asb() {
            return hpc[802] ?? hpd(802, 4352, 0);
        }
        public static System.String asD() {
            return hpc[803] ?? hpd(803, 4352, 0);
        }
        public static System.String asd() {
            return hpc[804] ?? hpd(804, 4352, 0);
        }
        public static System.String asE() {
            return hpc[805] ?? hpd(805, 4352, 0);
        }
        public static System.String ase() {
            return hpc[806] ?? hpd(806, 4352, 0);
        }
        public static System.String asF() {
            return hpc[807] ?? hpd(807, 4352, 0);
        }
        public static System.String asf() {
            return hpc[808] ?? hpd(808, 4352, 0);
        }
        public static System.String asG() {
            return hpc[809] ?? hpd(809, 4352, 0);
        }
        public static System.String asg() {
            return hpc[810] ?? hpd(810, 4352, 0);
        }
        public static System.String asH() {
            return hpc[811] ?? hpd(811, 4352, 0);
        }
        public static System.String ash() {
            return hpc[812] ?? hpd(812, 4352, 0);
        }
        public static System.String asI() {
            return hpc[813] ?? hpd(813, 4352, 0);
        }
        public static System.String asi() {
            return hpc[814] ?? hpd(814, 4352, 0);
        }
        public static System.String asJ() {
            return hpc[815] ?? hpd(815, 4352, 0);
        }
        public static System.String asj() {
            return hpc[816] ?? hpd(816, 4352, 0);
        }
        public static System.String asK() {
            return hpc[817] ?? hpd(817, 4352, 0);
        }
        public static System.String ask() {
            return hpc[818] ?? hpd(818, 4352, 0);
        }
        public static System.String asL() {
            return hpc[819] ?? hpd(819, 4352, 0);
        }
        public static System.String asl() {
            return hpc[820] ?? hpd(820, 4352, 0);
        }
        public static System.String asM() {
            return hpc[821] ?? hpd(821, 4352, 0);
        }
        public static System.String asm() {
            return hpc[822] ?? hpd(822, 4352, 0);
        }
        /// <summary>
        /// aSN, asN and asn read 823, 824 and 825. The fourth spelling, aSn, is declared near the
        /// end of the class at 1434, so these four names are 611 slots apart at most, and a search
        /// by alphabetical position alone finds only three of them.
        /// </summary>
        public static System.String aSN() {
            return hpc[823] ?? hpd(823, 4352, 0);
        }
        public static System.String asN() {
            return hpc[824] ?? hpd(824, 4352, 0);
        }
        public static System.String asn() {
            return hpc[825] ?? hpd(825, 4352, 0);
        }
        public static System.String asO() {
            return hpc[826] ?? hpd(826, 4352, 0);
        }
        public static System.String aso() {
            return hpc[827] ?? hpd(827, 4352, 0);
        }
        public static System.String aSp() {
            return hpc[828] ?? hpd(828, 4352, 0);
        }
        public static System.String asP() {
            return hpc[829] ?? hpd(829, 4352, 0);
        }
        public static System.String asp() {
            return hpc[830] ?? hpd(830, 4352, 0);
        }
        public static System.String aSQ() {
            return hpc[831] ?? hpd(831, 4352, 0);
        }
        public static System.String aSq() {
            return hpc[832] ?? hpd(832, 4352, 0);
        }
        public static System.String asQ() {
            return hpc[833] ?? hpd(833, 4352, 0);
        }
        public static System.String asq() {
            return hpc[834] ?? hpd(834, 4352, 0);
        }
        public static System.String aSR() {
            return hpc[835] ?? hpd(835, 4352, 0);
        }
        public static System.String aSr() {
            return hpc[836] ?? hpd(836, 4352, 0);
        }
        public static System.String asR() {
            return hpc[837] ?? hpd(837, 4352, 0);
        }
        public static System.String asr() {
            return hpc[838] ?? hpd(838, 4352, 0);
        }
        public static System.String aSS() {
            return hpc[839] ?? hpd(839, 4352, 0);
        }
        public static System.String aSs() {
            return hpc[840] ?? hpd(840, 4352, 0);
        }
        public static System.String asS() {
            return hpc[841] ?? hpd(841, 4352, 0);
        }
        public static System.String ass() {
            return hpc[842] ?? hpd(842, 4352, 0);
        }
        public static System.String aST() {
            return hpc[843] ?? hpd(843, 4352, 0);
        }
        public static System.String aSt() {
            return hpc[844] ?? hpd(844, 4352, 0);
        }
        public static System.String asT() {
            return hpc[845] ?? hpd(845, 4352, 0);
        }
        public static System.String ast() {
            return hpc[846] ?? hpd(846, 4352, 0);
        }
        public static System.String aSU() {
            return hpc[847] ?? hpd(847, 4352, 0);
        }
        public static System.String aSu() {
            return hpc[848] ?? hpd(848, 4352, 0);
        }
        public static System.String asU() {
            return hpc[849] ?? hpd(849, 4352, 0);
        }
        public static System.String asu() {
            return hpc[850] ?? hpd(850, 4352, 0);
        }
        public static System.String aSV() {
            return hpc[851] ?? hpd(851, 4352, 0);
        }
        public static System.String aSv() {
            return hpc[852] ?? hpd(852, 4352, 0);
        }
        public static System.String asV() {
            return hpc[853] ?? hpd(853, 4352, 0);
        }
        public static System.String asv() {
            return hpc[854] ?? hpd(854, 4352, 0);
        }
        public static System.String aSW() {
            return hpc[855] ?? hpd(855, 4352, 0);
        }
        public static System.String aSw() {
            return hpc[856] ?? hpd(856, 4352, 0);
        }
        public static System.String asW() {
            return hpc[857] ?? hpd(857, 4352, 0);
        }
        public static System.String asw() {
            return hpc[858] ?? hpd(858, 4352, 0);
        }
        public static System.String aSX() {
            return hpc[859] ?? hpd(859, 4352, 0);
        }
        public static System.String aSx() {
            return hpc[860] ?? hpd(860, 4352, 0);
        }
        public static System.String asX() {
            return hpc[861] ?? hpd(861, 4352, 0);
        }
        public static System.String asx() {
            return hpc[862] ?? hpd(862, 4352, 0);
        }
        public static System.String aSY() {
            return hpc[863] ?? hpd(863, 4352, 0);
        }
        public static System.String asY() {
            return hpc[864] ?? hpd(864, 4352, 0);
        }
        public static System.String asy() {
            return hpc[865] ?? hpd(865, 4352, 0);
        }
        public static System.String aSZ() {
            return hpc[866] ?? hpd(866, 4352, 0);
        }
        public static System.String aSz() {
            return hpc[867] ?? hpd(867, 4352, 0);
        }
        public static System.String asZ() {
            return hpc[868] ?? hpd(868, 4352, 0);
        }
        public static System.String asz() {
            return hpc[869] ?? hpd(869, 4352, 0);
        }
        /// <summary>
        /// aTA at 870 follows asz at 869 and opens the aT names, which run in pairs to aTi at 887;
        /// in each pair the uppercase last letter takes the lower slot, as aTA at 870 and aTa at
        /// 871 show.
        /// </summary>
        public static System.String aTA() {
            return hpc[870] ?? hpd(870, 4352, 0);
        }
        public static System.String aTa() {
            return hpc[871] ?? hpd(871, 4352, 0);
        }
        public static System.String aTB() {
            return hpc[872] ?? hpd(872, 4352, 0);
        }
        public static System.String aTb() {
            return hpc[873] ?? hpd(873, 4352, 0);
        }
        public static System.String aTC() {
            return hpc[874] ?? hpd(874, 4352, 0);
        }
        public static System.String aTc() {
            return hpc[875] ?? hpd(875, 4352, 0);
        }
        public static System.String aTD() {
            return hpc[876] ?? hpd(876, 4352, 0);
        }
        public static System.String aTd() {
            return hpc[877] ?? hpd(877, 4352, 0);
        }
        public static System.String aTE() {
            return hpc[878] ?? hpd(878, 4352, 0);
        }
        public static System.String aTe() {
            return hpc[879] ?? hpd(879, 4352, 0);
        }
        public static System.String aTF() {
            return hpc[880] ?? hpd(880, 4352, 0);
        }
        public static System.String aTf() {
            return hpc[881] ?? hpd(881, 4352, 0);
        }
        public static System.String aTG() {
            return hpc[882] ?? hpd(882, 4352, 0);
        }
        public static System.String aTg() {
            return hpc[883] ?? hpd(883, 4352, 0);
        }
        public static System.String aTH() {
            return hpc[884] ?? hpd(884, 4352, 0);
        }
        public static System.String aTh() {
            return hpc[885] ?? hpd(885, 4352, 0);
        }
        public static System.String aTI() {
            return hpc[886] ?? hpd(886, 4352, 0);
        }
        public static System.String aTi() {
            return hpc[887] ?? hpd(887, 4352, 0);
        }
        /// <summary>
        /// aUC, aUl, avA and avY at 888 to 891 are single names in a thin part of the alphabet;
        /// together with the aw names from 892 on, they show that block sizes follow which names
        /// exist, not any fixed stride.
        /// </summary>
        public static System.String aUC() {
            return hpc[888] ?? hpd(888, 4352, 0);
        }
        public static System.String aUl() {
            return hpc[889] ?? hpd(889, 4352, 0);
        }
        public static System.String avA() {
            return hpc[890] ?? hpd(890, 4352, 0);
        }
        public static System.String avY() {
            return hpc[891] ?? hpd(891, 4352, 0);
        }
        /// <summary>
        /// awC to awH take 892 to 902; with no awh declared, axH follows at 903, and the ax names
        /// then run to axz at 910.
        /// </summary>
        public static System.String awC() {
            return hpc[892] ?? hpd(892, 4352, 0);
        }
        public static System.String awc() {
            return hpc[893] ?? hpd(893, 4352, 0);
        }
        public static System.String awD() {
            return hpc[894] ?? hpd(894, 4352, 0);
        }
        public static System.String awd() {
            return hpc[895] ?? hpd(895, 4352, 0);
        }
        public static System.String awE() {
            return hpc[896] ?? hpd(896, 4352, 0);
        }
        public static System.String awe() {
            return hpc[897] ?? hpd(897, 4352, 0);
        }
        public static System.String awF() {
            return hpc[898] ?? hpd(898, 4352, 0);
        }
        public static System.String awf() {
            return hpc[899] ?? hpd(899, 4352, 0);
        }
        public static System.String awG() {
            return hpc[900] ?? hpd(900, 4352, 0);
        }
        public static System.String awg() {
            return hpc[901] ?? hpd(901, 4352, 0);
        }
        public static System.String awH() {
            return hpc[902] ?? hpd(902, 4352, 0);
        }
        public static System.String axH() {
            return hpc[903] ?? hpd(903, 4352, 0);
        }
        public static System.String aXo() {
            return hpc[904] ?? hpd(904, 4352, 0);
        }
        public static System.String axX() {
            return hpc[905] ?? hpd(905, 4352, 0);
        }
        public static System.String axx() {
            return hpc[906] ?? hpd(906, 4352, 0);
        }
        public static System.String axY() {
            return hpc[907] ?? hpd(907, 4352, 0);
        }
        public static System.String axy() {
            return hpc[908] ?? hpd(908, 4352, 0);
        }
        public static System.String axZ() {
            return hpc[909] ?? hpd(909, 4352, 0);
        }
        public static System.String axz() {
            return hpc[910] ?? hpd(910, 4352, 0);
        }
        /// <summary>
        /// aYA at 911 is the only aY name; ayL follows at 912 and the ay names run to ayp at 921,
        /// just before azA at 922.
        /// </summary>
        public static System.String aYA() {
            return hpc[911] ?? hpd(911, 4352, 0);
        }
        public static System.String ayL() {
            return hpc[912] ?? hpd(912, 4352, 0);
        }
        public static System.String ayl() {
            return hpc[913] ?? hpd(913, 4352, 0);
        }
        public static System.String ayM() {
            return hpc[914] ?? hpd(914, 4352, 0);
        }
        public static System.String aym() {
            return hpc[915] ?? hpd(915, 4352, 0);
        }
        public static System.String ayN() {
            return hpc[916] ?? hpd(916, 4352, 0);
        }
        public static System.String ayn() {
            return hpc[917] ?? hpd(917, 4352, 0);
        }
        public static System.String ayO() {
            return hpc[918] ?? hpd(918, 4352, 0);
        }
        public static System.String ayo() {
            return hpc[919] ?? hpd(919, 4352, 0);
        }
        public static System.String ayP() {
            return hpc[920] ?? hpd(920, 4352, 0);
        }
        public static System.String ayp() {
            return hpc[921] ?? hpd(921, 4352, 0);
        }
        /// <summary>
        /// azA to azD at 922 to 928 come before aZj at 929 because a to d sort before j when case
        /// is ignored, so the z block interleaves azX and aZX spellings in one range up to aZz at
        /// 980.
        /// </summary>
        public static System.String azA() {
            return hpc[922] ?? hpd(922, 4352, 0);
        }
        public static System.String aza() {
            return hpc[923] ?? hpd(923, 4352, 0);
        }
        public static System.String azB() {
            return hpc[924] ?? hpd(924, 4352, 0);
        }
        public static System.String azb() {
            return hpc[925] ?? hpd(925, 4352, 0);
        }
        public static System.String azC() {
            return hpc[926] ?? hpd(926, 4352, 0);
        }
        public static System.String azc() {
            return hpc[927] ?? hpd(927, 4352, 0);
        }
        public static System.String azD() {
            return hpc[928] ?? hpd(928, 4352, 0);
        }
        /// <summary>
        /// aZj, aZK, aZk, aZL, aZl and azl take 929 to 934. aZl and azl differ only in the case of
        /// the second letter, so capitalisation anywhere in a name, not only in the last letter,
        /// can separate two accessors.
        /// </summary>
        public static System.String aZj() {
            return hpc[929] ?? hpd(929, 4352, 0);
        }
        public static System.String aZK() {
            return hpc[930] ?? hpd(930, 4352, 0);
        }
        public static System.String aZk() {
            return hpc[931] ?? hpd(931, 4352, 0);
        }
        public static System.String aZL() {
            return hpc[932] ?? hpd(932, 4352, 0);
        }
        public static System.String aZl() {
            return hpc[933] ?? hpd(933, 4352, 0);
        }
        public static System.String azl() {
            return hpc[934] ?? hpd(934, 4352, 0);
        }
        public static System.String aZM() {
            return hpc[935] ?? hpd(935, 4352, 0);
        }
        public static System.String aZm() {
            return hpc[936] ?? hpd(936, 4352, 0);
        }
        public static System.String azM() {
            return hpc[937] ?? hpd(937, 4352, 0);
        }
        public static System.String azm() {
            return hpc[938] ?? hpd(938, 4352, 0);
        }
        public static System.String aZN() {
            return hpc[939] ?? hpd(939, 4352, 0);
        }
        public static System.String aZn() {
            return hpc[940] ?? hpd(940, 4352, 0);
        }
        public static System.String azN() {
            return hpc[941] ?? hpd(941, 4352, 0);
        }
        public static System.String azn() {
            return hpc[942] ?? hpd(942, 4352, 0);
        }
        public static System.String aZO() {
            return hpc[943] ?? hpd(943, 4352, 0);
        }
        public static System.String aZo() {
            return hpc[944] ?? hpd(944, 4352, 0);
        }
        public static System.String azO() {
            return hpc[945] ?? hpd(945, 4352, 0);
        }
        public static System.String azo() {
            return hpc[946] ?? hpd(946, 4352, 0);
        }
        public static System.String aZP() {
            return hpc[947] ?? hpd(947, 4352, 0);
        }
        public static System.String aZp() {
            return hpc[948] ?? hpd(948, 4352, 0);
        }
        public static System.String azP() {
            return hpc[949] ?? hpd(949, 4352, 0);
        }
        public static System.String azp() {
            return hpc[950] ?? hpd(950, 4352, 0);
        }
        public static System.String aZQ() {
            return hpc[951] ?? hpd(951, 4352, 0);
        }
        public static System.String aZq() {
            return hpc[952] ?? hpd(952, 4352, 0);
        }
        public static System.String azQ() {
            return hpc[953] ?? hpd(953, 4352, 0);
        }
        public static System.String azq() {
            return hpc[954] ?? hpd(954, 4352, 0);
        }
        public static System.String aZR() {
            return hpc[955] ?? hpd(955, 4352, 0);
        }
        public static System.String aZr() {
            return hpc[956] ?? hpd(956, 4352, 0);
        }
        public static System.String azR() {
            return hpc[957] ?? hpd(957, 4352, 0);
        }
        public static System.String azr() {
            return hpc[958] ?? hpd(958, 4352, 0);
        }
        public static System.String aZS() {
            return hpc[959] ?? hpd(959, 4352, 0);
        }
        public static System.String aZs() {
            return hpc[960] ?? hpd(960, 4352, 0);
        }
        public static System.String azS() {
            return hpc[961] ?? hpd(961, 4352, 0);
        }
        public static System.String azs() {
            return hpc[962] ?? hpd(962, 4352, 0);
        }
        public static System.String aZT() {
            return hpc[963] ?? hpd(963, 4352, 0);
        }
        public static System.String aZt() {
            return hpc[964] ?? hpd(964, 4352, 0);
        }
        public static System.String azT() {
            return hpc[965] ?? hpd(965, 4352, 0);
        }
        public static System.String aZU() {
            return hpc[966] ?? hpd(966, 4352, 0);
        }
        public static System.String aZu() {
            return hpc[967] ?? hpd(967, 4352, 0);
        }
        public static System.String aZV() {
            return hpc[968] ?? hpd(968, 4352, 0);
        }
        public static System.String aZv() {
            return hpc[969] ?? hpd(969, 4352, 0);
        }
        public static System.String aZW() {
            return hpc[970] ?? hpd(970, 4352, 0);
        }
        public static System.String aZw() {
            return hpc[971] ?? hpd(971, 4352, 0);
        }
        public static System.String aZX() {
            return hpc[972] ?? hpd(972, 4352, 0);
        }
        public static System.String aZx() {
            return hpc[973] ?? hpd(973, 4352, 0);
        }
        public static System.String azX() {
            return hpc[974] ?? hpd(974, 4352, 0);
        }
        public static System.String azx() {
            return hpc[975] ?? hpd(975, 4352, 0);
        }
        public static System.String aZY() {
            return hpc[976] ?? hpd(976, 4352, 0);
        }
        public static System.String aZy() {
            return hpc[977] ?? hpd(977, 4352, 0);
        }
        public static System.String azY() {
            return hpc[978] ?? hpd(978, 4352, 0);
        }
        public static System.String aZZ() {
            return hpc[979] ?? hpd(979, 4352, 0);
        }
        public static System.String aZz() {
            return hpc[980] ?? hpd(980, 4352, 0);
        }
        /// <summary>
        /// BAG at 981 is the first name starting with B and follows aZz at 980 without a gap.
        /// Case-insensitive order puts every a name before every b name, so the change of initial
        /// letter does not restart the numbering.
        /// </summary>
        public static System.String BAG() {
            return hpc[981] ?? hpd(981, 4352, 0);
        }
        public static System.String BAg() {
            return hpc[982] ?? hpd(982, 4352, 0);
        }
        public static System.String BAH() {
            return hpc[983] ?? hpd(983, 4352, 0);
        }
        public static System.String BAh() {
            return hpc[984] ?? hpd(984, 4352, 0);
        }
        public static System.String BAI() {
            return hpc[985] ?? hpd(985, 4352, 0);
        }
        public static System.String BAi() {
            return hpc[986] ?? hpd(986, 4352, 0);
        }
        /// <summary>
        /// BAI, BAi and Bai read 985, 986 and 987; with no BaI declared, the three spellings occupy
        /// three adjacent slots in uppercase-first order.
        /// </summary>
        public static System.String Bai() {
            return hpc[987] ?? hpd(987, 4352, 0);
        }
        public static System.String BAJ() {
            return hpc[988] ?? hpd(988, 4352, 0);
        }
        public static System.String BAj() {
            return hpc[989] ?? hpd(989, 4352, 0);
        }
        public static System.String BaJ() {
            return hpc[990] ?? hpd(990, 4352, 0);
        }
        public static System.String BAK() {
            return hpc[991] ?? hpd(991, 4352, 0);
        }
        public static System.String BAk() {
            return hpc[992] ?? hpd(992, 4352, 0);
        }
        public static System.String BaP() {
            return hpc[993] ?? hpd(993, 4352, 0);
        }
        public static System.String Bap() {
            return hpc[994] ?? hpd(994, 4352, 0);
        }
        public static System.String BaQ() {
            return hpc[995] ?? hpd(995, 4352, 0);
        }
        /// <summary>
        /// BBg at 996 begins the BB names, which continue to BBj at 1002; BBk is not among them but
        /// is declared near the end at 1432, so the BB names do not lie in one contiguous range.
        /// </summary>
        public static System.String BBg() {
            return hpc[996] ?? hpd(996, 4352, 0);
        }
        public static System.String BBH() {
            return hpc[997] ?? hpd(997, 4352, 0);
        }
        public static System.String BBh() {
            return hpc[998] ?? hpd(998, 4352, 0);
        }
        public static System.String BBI() {
            return hpc[999] ?? hpd(999, 4352, 0);
        }
        public static System.String BBi() {
            return hpc[1000] ?? hpd(1000, 4352, 0);
        }
        public static System.String BBJ() {
            return hpc[1001] ?? hpd(1001, 4352, 0);
        }
        public static System.String BBj() {
            return hpc[1002] ?? hpd(1002, 4352, 0);
        }
        public static System.String BbM() {
            return hpc[1003] ?? hpd(1003, 4352, 0);
        }
        public static System.String Bch() {
            return hpc[1004] ?? hpd(1004, 4352, 0);
        }
        public static System.String BCu() {
            return hpc[1005] ?? hpd(1005, 4352, 0);
        }
        public static System.String Beg() {
            return hpc[1006] ?? hpd(1006, 4352, 0);
        }
        /// <summary>
        /// BfR, BfS, Bfs, BfT, Bft, BfU and Bfu take 1007 to 1013; each letter after Bf appears in
        /// capital form first, and a lone BfR has no lowercase partner.
        /// </summary>
        public static System.String BfR() {
            return hpc[1007] ?? hpd(1007, 4352, 0);
        }
        public static System.String BfS() {
            return hpc[1008] ?? hpd(1008, 4352, 0);
        }
        public static System.String Bfs() {
            return hpc[1009] ?? hpd(1009, 4352, 0);
        }
        public static System.String BfT() {
            return hpc[1010] ?? hpd(1010, 4352, 0);
        }
        public static System.String Bft() {
            return hpc[1011] ?? hpd(1011, 4352, 0);
        }
        public static System.String BfU() {
            return hpc[1012] ?? hpd(1012, 4352, 0);
        }
        public static System.String Bfu() {
            return hpc[1013] ?? hpd(1013, 4352, 0);
        }
        public static System.String BGv() {
            return hpc[1014] ?? hpd(1014, 4352, 0);
        }
        public static System.String BhA() {
            return hpc[1015] ?? hpd(1015, 4352, 0);
        }
        public static System.String Bha() {
            return hpc[1016] ?? hpd(1016, 4352, 0);
        }
        public static System.String BHT() {
            return hpc[1017] ?? hpd(1017, 4352, 0);
        }
        public static System.String BHt() {
            return hpc[1018] ?? hpd(1018, 4352, 0);
        }
        public static System.String BHU() {
            return hpc[1019] ?? hpd(1019, 4352, 0);
        }
        public static System.String BHu() {
            return hpc[1020] ?? hpd(1020, 4352, 0);
        }
        public static System.String BHV() {
            return hpc[1021] ?? hpd(1021, 4352, 0);
        }
        public static System.String BHv() {
            return hpc[1022] ?? hpd(1022, 4352, 0);
        }
        public static System.String BHW() {
            return hpc[1023] ?? hpd(1023, 4352, 0);
        }
        public static System.String BHw() {
            return hpc[1024] ?? hpd(1024, 4352, 0);
        }
        public static System.String BHX() {
            return hpc[1025] ?? hpd(1025, 4352, 0);
        }
        public static System.String BHx() {
            return hpc[1026] ?? hpd(1026, 4352, 0);
        }
        public static System.String BHY() {
            return hpc[1027] ?? hpd(1027, 4352, 0);
        }
        public static System.String BHy() {
            return hpc[1028] ?? hpd(1028, 4352, 0);
        }
        public static System.String BHZ() {
            return hpc[1029] ?? hpd(1029, 4352, 0);
        }
        public static System.String BHz() {
            return hpc[1030] ?? hpd(1030, 4352, 0);
        }
        public static System.String BiB() {
            return hpc[1031] ?? hpd(1031, 4352, 0);
        }
        public static System.String Bib() {
            return hpc[1032] ?? hpd(1032, 4352, 0);
        }
        public static System.String BiC() {
            return hpc[1033] ?? hpd(1033, 4352, 0);
        }
        public static System.String BIJ() {
            return hpc[1034] ?? hpd(1034, 4352, 0);
        }
        public static System.String BIj() {
            return hpc[1035] ?? hpd(1035, 4352, 0);
        }
        public static System.String BIK() {
            return hpc[1036] ?? hpd(1036, 4352, 0);
        }
        public static System.String BIp() {
            return hpc[1037] ?? hpd(1037, 4352, 0);
        }
        public static System.String BIR() {
            return hpc[1038] ?? hpd(1038, 4352, 0);
        }
        public static System.String BIu() {
            return hpc[1039] ?? hpd(1039, 4352, 0);
        }
        public static System.String BIX() {
            return hpc[1040] ?? hpd(1040, 4352, 0);
        }
        public static System.String BkB() {
            return hpc[1041] ?? hpd(1041, 4352, 0);
        }
        public static System.String Bkb() {
            return hpc[1042] ?? hpd(1042, 4352, 0);
        }
        public static System.String BkC() {
            return hpc[1043] ?? hpd(1043, 4352, 0);
        }
        public static System.String Bkc() {
            return hpc[1044] ?? hpd(1044, 4352, 0);
        }
        public static System.String BkD() {
            return hpc[1045] ?? hpd(1045, 4352, 0);
        }
        public static System.String Bkd() {
            return hpc[1046] ?? hpd(1046, 4352, 0);
        }
        public static System.String BkE() {
            return hpc[1047] ?? hpd(1047, 4352, 0);
        }
        public static System.String Bke() {
            return hpc[1048] ?? hpd(1048, 4352, 0);
        }
        public static System.String Bkj() {
            return hpc[1049] ?? hpd(1049, 4352, 0);
        }
        public static System.String BKn() {
            return hpc[1050] ?? hpd(1050, 4352, 0);
        }
        public static System.String BKO() {
            return hpc[1051] ?? hpd(1051, 4352, 0);
        }
        public static System.String BkT() {
            return hpc[1052] ?? hpd(1052, 4352, 0);
        }
        /// <summary>
        /// BLL and BLl at 1053 and 1054 open the BL names, which run to BLU at 1071. BLM reads
        /// 1055, while BlM, differing from it only in the l, reads 1433 near the end.
        /// </summary>
        public static System.String BLL() {
            return hpc[1053] ?? hpd(1053, 4352, 0);
        }
        public static System.String BLl() {
            return hpc[1054] ?? hpd(1054, 4352, 0);
        }
        public static System.String BLM() {
            return hpc[1055] ?? hpd(1055, 4352, 0);
        }
        public static System.String BLm() {
            return hpc[1056] ?? hpd(1056, 4352, 0);
        }
        public static System.String BLN() {
            return hpc[1057] ?? hpd(1057, 4352, 0);
        }
        public static System.String BLn() {
            return hpc[1058] ?? hpd(1058, 4352, 0);
        }
        public static System.String BLO() {
            return hpc[1059] ?? hpd(1059, 4352, 0);
        }
        public static System.String BLo() {
            return hpc[1060] ?? hpd(1060, 4352, 0);
        }
        public static System.String BLP() {
            return hpc[1061] ?? hpd(1061, 4352, 0);
        }
        public static System.String BLp() {
            return hpc[1062] ?? hpd(1062, 4352, 0);
        }
        public static System.String BLQ() {
            return hpc[1063] ?? hpd(1063, 4352, 0);
        }
        public static System.String BLq() {
            return hpc[1064] ?? hpd(1064, 4352, 0);
        }
        public static System.String BLR() {
            return hpc[1065] ?? hpd(1065, 4352, 0);
        }
        public static System.String BLr() {
            return hpc[1066] ?? hpd(1066, 4352, 0);
        }
        public static System.String BLS() {
            return hpc[1067] ?? hpd(1067, 4352, 0);
        }
        public static System.String BLs() {
            return hpc[1068] ?? hpd(1068, 4352, 0);
        }
        public static System.String BLT() {
            return hpc[1069] ?? hpd(1069, 4352, 0);
        }
        public static System.String BLt() {
            return hpc[1070] ?? hpd(1070, 4352, 0);
        }
        public static System.String BLU() {
            return hpc[1071] ?? hpd(1071, 4352, 0);
        }
        /// <summary>
        /// From dd at 1072 onward the names are mostly two letters long, but the shorter names
        /// change nothing: dd follows BLU at 1071 and reads the next slot. With 717 accessors above
        /// it, 355 + 717 = 1072.
        /// </summary>
        public static System.String dd() {
            return hpc[1072] ?? hpd(1072, 4352, 0);
        }
        public static System.String df() {
            return hpc[1073] ?? hpd(1073, 4352, 0);
        }
        public static System.String dg() {
            return hpc[1074] ?? hpd(1074, 4352, 0);
        }
        public static System.String dS() {
            return hpc[1075] ?? hpd(1075, 4352, 0);
        }
        public static System.String dV() {
            return hpc[1076] ?? hpd(1076, 4352, 0);
        }
        /// <summary>
        /// Dx, DY, dY and dy read 1077 to 1080. A call to dy where DY was meant returns the element
        /// at 1080 instead of 1078, and both compile, so two-letter names that differ only in case
        /// need the same care as longer ones.
        /// </summary>
        public static System.String Dx() {
            return hpc[1077] ?? hpd(1077, 4352, 0);
        }
        public static System.String DY() {
            return hpc[1078] ?? hpd(1078, 4352, 0);
        }
        public static System.String dY() {
            return hpc[1079] ?? hpd(1079, 4352, 0);
        }
        public static System.String dy() {
            return hpc[1080] ?? hpd(1080, 4352, 0);
        }
        public static System.String dZ() {
            return hpc[1081] ?? hpd(1081, 4352, 0);
        }
        public static System.String ED() {
            return hpc[1082] ?? hpd(1082, 4352, 0);
        }
        public static System.String EF() {
            return hpc[1083] ?? hpd(1083, 4352, 0);
        }
        public static System.String Ef() {
            return hpc[1084] ?? hpd(1084, 4352, 0);
        }
        public static System.String EG() {
            return hpc[1085] ?? hpd(1085, 4352, 0);
        }
        public static System.String Eg() {
            return hpc[1086] ?? hpd(1086, 4352, 0);
        }
        public static System.String EH() {
            return hpc[1087] ?? hpd(1087, 4352, 0);
        }
        public static System.String Eh() {
            return hpc[1088] ?? hpd(1088, 4352, 0);
        }
        public static System.String EI() {
            return hpc[1089] ?? hpd(1089, 4352, 0);
        }
        public static System.String Ei() {
            return hpc[1090] ?? hpd(1090, 4352, 0);
        }
        public static System.String EJ() {
            return hpc[1091] ?? hpd(1091, 4352, 0);
        }
        /// <summary>
        /// en at 1092 sits between EJ at 1091 and Es at 1093, which is case-insensitive order: ej,
        /// en, es. typeof(baa.cal).GetMethod("en") finds this method, since reflection matches
        /// names case-sensitively unless BindingFlags.IgnoreCase is given.
        /// </summary>
        public static System.String en() {
            return hpc[1092] ?? hpd(1092, 4352, 0);
        }
        public static System.String Es() {
            return hpc[1093] ?? hpd(1093, 4352, 0);
        }
        public static System.String EU() {
            return hpc[1094] ?? hpd(1094, 4352, 0);
        }
        public static System.String eu() {
            return hpc[1095] ?? hpd(1095, 4352, 0);
        }
        public static System.String eV() {
            return hpc[1096] ?? hpd(1096, 4352, 0);
        }
        public static System.String ev() {
            return hpc[1097] ?? hpd(1097, 4352, 0);
        }
        public static System.String Ew() {
            return hpc[1098] ?? hpd(1098, 4352, 0);
        }
        public static System.String ez() {
            return hpc[1099] ?? hpd(1099, 4352, 0);
        }
        public static System.String Fa() {
            return hpc[1100] ?? hpd(1100, 4352, 0);
        }
        public static System.String Fe() {
            return hpc[1101] ?? hpd(1101, 4352, 0);
        }
        public static System.String Ff() {
            return hpc[1102] ?? hpd(1102, 4352, 0);
        }
        public static System.String Fh() {
            return hpc[1103] ?? hpd(1103, 4352, 0);
        }
        public static System.String FJ() {
            return hpc[1104] ?? hpd(1104, 4352, 0);
        }
        public static System.String Fj() {
            return hpc[1105] ?? hpd(1105, 4352, 0);
        }
        public static System.String fM() {
            return hpc[1106] ?? hpd(1106, 4352, 0);
        }
        public static System.String fN() {
            return hpc[1107] ?? hpd(1107, 4352, 0);
        }
        public static System.String FQ() {
            return hpc[1108] ?? hpd(1108, 4352, 0);
        }
        public static System.String fq() {
            return hpc[1109] ?? hpd(1109, 4352, 0);
        }
        public static System.String FR() {
            return hpc[1110] ?? hpd(1110, 4352, 0);
        }
        public static System.String fR() {
            return hpc[1111] ?? hpd(1111, 4352, 0);
        }
        public static System.String Fu() {
            return hpc[1112] ?? hpd(1112, 4352, 0);
        }
        public static System.String FY() {
            return hpc[1113] ?? hpd(1113, 4352, 0);
        }
        public static System.String Fy() {
            return hpc[1114] ?? hpd(1114, 4352, 0);
        }
        /// <summary>
        /// gA to gz at 1115 to 1187 form a dense run of g spellings; where all four forms exist, as
        /// GQ, Gq, gQ and gq at 1148 to 1151, they take four adjacent slots in uppercase-first
        /// order.
        /// </summary>
        public static System.String gA() {
            return hpc[1115] ?? hpd(1115, 4352, 0);
        }
        public static System.String ga() {
            return hpc[1116] ?? hpd(1116, 4352, 0);
        }
        public static System.String gB() {
            return hpc[1117] ?? hpd(1117, 4352, 0);
        }
        public static System.String gb() {
            return hpc[1118] ?? hpd(1118, 4352, 0);
        }
        public static System.String gC() {
            return hpc[1119] ?? hpd(1119, 4352, 0);
        }
        public static System.String gc() {
            return hpc[1120] ?? hpd(1120, 4352, 0);
        }
        public static System.String gD() {
            return hpc[1121] ?? hpd(1121, 4352, 0);
        }
        public static System.String gd() {
            return hpc[1122] ?? hpd(1122, 4352, 0);
        }
        public static System.String gE() {
            return hpc[1123] ?? hpd(1123, 4352, 0);
        }
        public static System.String ge() {
            return hpc[1124] ?? hpd(1124, 4352, 0);
        }
        public static System.String gF() {
            return hpc[1125] ?? hpd(1125, 4352, 0);
        }
        public static System.String gf() {
            return hpc[1126] ?? hpd(1126, 4352, 0);
        }
        public static System.String gG() {
            return hpc[1127] ?? hpd(1127, 4352, 0);
        }
        public static System.String gg() {
            return hpc[1128] ?? hpd(1128, 4352, 0);
        }
        public static System.String gH() {
            return hpc[1129] ?? hpd(1129, 4352, 0);
        }
        public static System.String gh() {
            return hpc[1130] ?? hpd(1130, 4352, 0);
        }
        public static System.String gI() {
            return hpc[1131] ?? hpd(1131, 4352, 0);
        }
        public static System.String gi() {
            return hpc[1132] ?? hpd(1132, 4352, 0);
        }
        public static System.String gJ() {
            return hpc[1133] ?? hpd(1133, 4352, 0);
        }
        public static System.String gj() {
            return hpc[1134] ?? hpd(1134, 4352, 0);
        }
        public static System.String gK() {
            return hpc[1135] ?? hpd(1135, 4352, 0);
        }
        public static System.String gk() {
            return hpc[1136] ?? hpd(1136, 4352, 0);
        }
        public static System.String gL() {
            return hpc[1137] ?? hpd(1137, 4352, 0);
        }
        public static System.String gl() {
            return hpc[1138] ?? hpd(1138, 4352, 0);
        }
        public static System.String gM() {
            return hpc[1139] ?? hpd(1139, 4352, 0);
        }
        public static System.String gm() {
            return hpc[1140] ?? hpd(1140, 4352, 0);
        }
        public static System.String gN() {
            return hpc[1141] ?? hpd(1141, 4352, 0);
        }
        public static System.String gn() {
            return hpc[1142] ?? hpd(1142, 4352, 0);
        }
        public static System.String gO() {
            return hpc[1143] ?? hpd(1143, 4352, 0);
        }
        /// <summary>
        /// go reads 1144, between gO at 1143 and Gp at 1145. Because the accessors are method
        /// calls, their results cannot be used where C# requires a constant, such as a const field
        /// or a case label; only the Strings constants can.
        /// </summary>
        public static System.String go() {
            return hpc[1144] ?? hpd(1144, 4352, 0);
        }
        public static System.String Gp() {
            return hpc[1145] ?? hpd(1145, 4352, 0);
        }
        public static System.String gP() {
            return hpc[1146] ?? hpd(1146, 4352, 0);
        }
        public static System.String gp() {
            return hpc[1147] ?? hpd(1147, 4352, 0);
        }
        public static System.String GQ() {
            return hpc[1148] ?? hpd(1148, 4352, 0);
        }
        public static System.String Gq() {
            return hpc[1149] ?? hpd(1149, 4352, 0);
        }
        public static System.String gQ() {
            return hpc[1150] ?? hpd(1150, 4352, 0);
        }
        public static System.String gq() {
            return hpc[1151] ?? hpd(1151, 4352, 0);
        }
        public static System.String GR() {
            return hpc[1152] ?? hpd(1152, 4352, 0);
        }
        public static System.String Gr() {
            return hpc[1153] ?? hpd(1153, 4352, 0);
        }
        public static System.String gR() {
            return hpc[1154] ?? hpd(1154, 4352, 0);
        }
        public static System.String gr() {
            return hpc[1155] ?? hpd(1155, 4352, 0);
        }
        public static System.String GS() {
            return hpc[1156] ?? hpd(1156, 4352, 0);
        }
        public static System.String Gs() {
            return hpc[1157] ?? hpd(1157, 4352, 0);
        }
        public static System.String gS() {
            return hpc[1158] ?? hpd(1158, 4352, 0);
        }
        public static System.String gs() {
            return hpc[1159] ?? hpd(1159, 4352, 0);
        }
        public static System.String GT() {
            return hpc[1160] ?? hpd(1160, 4352, 0);
        }
        public static System.String Gt() {
            return hpc[1161] ?? hpd(1161, 4352, 0);
        }
        public static System.String gT() {
            return hpc[1162] ?? hpd(1162, 4352, 0);
        }
        public static System.String gt() {
            return hpc[1163] ?? hpd(1163, 4352, 0);
        }
        public static System.String GU() {
            return hpc[1164] ?? hpd(1164, 4352, 0);
        }
        public static System.String Gu() {
            return hpc[1165] ?? hpd(1165, 4352, 0);
        }
        public static System.String gU() {
            return hpc[1166] ?? hpd(1166, 4352, 0);
        }
        public static System.String gu() {
            return hpc[1167] ?? hpd(1167, 4352, 0);
        }
        public static System.String GV() {
            return hpc[1168] ?? hpd(1168, 4352, 0);
        }
        public static System.String Gv() {
            return hpc[1169] ?? hpd(1169, 4352, 0);
        }
        public static System.String gV() {
            return hpc[1170] ?? hpd(1170, 4352, 0);
        }
        public static System.String gv() {
            return hpc[1171] ?? hpd(1171, 4352, 0);
        }
        public static System.String GW() {
            return hpc[1172] ?? hpd(1172, 4352, 0);
        }
        public static System.String Gw() {
            return hpc[1173] ?? hpd(1173, 4352, 0);
        }
        public static System.String gW() {
            return hpc[1174] ?? hpd(1174, 4352, 0);
        }
        public static System.String gw() {
            return hpc[1175] ?? hpd(1175, 4352, 0);
        }
        public static System.String GX() {
            return hpc[1176] ?? hpd(1176, 4352, 0);
        }
        public static System.String Gx() {
            return hpc[1177] ?? hpd(1177, 4352, 0);
        }
        public static System.String gX() {
            return hpc[1178] ?? hpd(1178, 4352, 0);
        }
        public static System.String gx() {
            return hpc[1179] ?? hpd(1179, 4352, 0);
        }
        public static System.String GY() {
            return hpc[1180] ?? hpd(1180, 4352, 0);
        }
        public static System.String Gy() {
            return hpc[1181] ?? hpd(1181, 4352, 0);
        }
        public static System.String gY() {
            return hpc[1182] ?? hpd(1182, 4352, 0);
        }
        public static System.String gy() {
            return hpc[1183] ?? hpd(1183, 4352, 0);
        }
        public static System.String GZ() {
            return hpc[1184] ?? hpd(1184, 4352, 0);
        }
        public static System.String Gz() {
            return hpc[1185] ?? hpd(1185, 4352, 0);
        }
        public static System.String gZ() {
            return hpc[1186] ?? hpd(1186, 4352, 0);
        }
        public static System.String gz() {
            return hpc[1187] ?? hpd(1187, 4352, 0);
        }
        public static System.String HA() {
            return hpc[1188] ?? hpd(1188, 4352, 0);
        }
        public static System.String Ha() {
            return hpc[1189] ?? hpd(1189, 4352, 0);
        }
        public static System.String hA() {
            return hpc[1190] ?? hpd(1190, 4352, 0);
        }
        public static System.String HB() {
            return hpc[1191] ?? hpd(1191, 4352, 0);
        }
        public static System.String Hb() {
            return hpc[1192] ?? hpd(1192, 4352, 0);
        }
        public static System.String HC() {
            return hpc[1193] ?? hpd(1193, 4352, 0);
        }
        public static System.String Hc() {
            return hpc[1194] ?? hpd(1194, 4352, 0);
        }
        public static System.String hC() {
            return hpc[1195] ?? hpd(1195, 4352, 0);
        }
        public static System.String Hv() {
            return hpc[1196] ?? hpd(1196, 4352, 0);
        }
        public static System.String Hy() {
            return hpc[1197] ?? hpd(1197, 4352, 0);
        }
        public static System.String hy() {
            return hpc[1198] ?? hpd(1198, 4352, 0);
        }
        public static System.String hz() {
            return hpc[1199] ?? hpd(1199, 4352, 0);
        }
        /// <summary>
        /// IA, Ia, iA and ia take 1200 to 1203 and open the densest run of four-way case groups,
        /// which continues to Iz at 1280.
        /// </summary>
        public static System.String IA() {
            return hpc[1200] ?? hpd(1200, 4352, 0);
        }
        public static System.String Ia() {
            return hpc[1201] ?? hpd(1201, 4352, 0);
        }
        public static System.String iA() {
            return hpc[1202] ?? hpd(1202, 4352, 0);
        }
        public static System.String ia() {
            return hpc[1203] ?? hpd(1203, 4352, 0);
        }
        public static System.String IB() {
            return hpc[1204] ?? hpd(1204, 4352, 0);
        }
        public static System.String Ib() {
            return hpc[1205] ?? hpd(1205, 4352, 0);
        }
        public static System.String iB() {
            return hpc[1206] ?? hpd(1206, 4352, 0);
        }
        public static System.String ib() {
            return hpc[1207] ?? hpd(1207, 4352, 0);
        }
        public static System.String IC() {
            return hpc[1208] ?? hpd(1208, 4352, 0);
        }
        public static System.String Ic() {
            return hpc[1209] ?? hpd(1209, 4352, 0);
        }
        public static System.String iC() {
            return hpc[1210] ?? hpd(1210, 4352, 0);
        }
        public static System.String ic() {
            return hpc[1211] ?? hpd(1211, 4352, 0);
        }
        /// <summary>
        /// ID, Id, iD and id take 1212 to 1215, a full set of four case spellings. Code completion
        /// that matches case-insensitively lists all four, so a name picked from such a list needs
        /// its case checked against the intended slot.
        /// </summary>
        public static System.String ID() {
            return hpc[1212] ?? hpd(1212, 4352, 0);
        }
        public static System.String Id() {
            return hpc[1213] ?? hpd(1213, 4352, 0);
        }
        public static System.String iD() {
            return hpc[1214] ?? hpd(1214, 4352, 0);
        }
        public static System.String id() {
            return hpc[1215] ?? hpd(1215, 4352, 0);
        }
        public static System.String IE() {
            return hpc[1216] ?? hpd(1216, 4352, 0);
        }
        public static System.String Ie() {
            return hpc[1217] ?? hpd(1217, 4352, 0);
        }
        public static System.String iE() {
            return hpc[1218] ?? hpd(1218, 4352, 0);
        }
        public static System.String ie() {
            return hpc[1219] ?? hpd(1219, 4352, 0);
        }
        public static System.String IF() {
            return hpc[1220] ?? hpd(1220, 4352, 0);
        }
        public static System.String If() {
            return hpc[1221] ?? hpd(1221, 4352, 0);
        }
        public static System.String iF() {
            return hpc[1222] ?? hpd(1222, 4352, 0);
        }
        public static System.String IG() {
            return hpc[1223] ?? hpd(1223, 4352, 0);
        }
        public static System.String Ig() {
            return hpc[1224] ?? hpd(1224, 4352, 0);
        }
        public static System.String iG() {
            return hpc[1225] ?? hpd(1225, 4352, 0);
        }
        public static System.String ig() {
            return hpc[1226] ?? hpd(1226, 4352, 0);
        }
        public static System.String IH() {
            return hpc[1227] ?? hpd(1227, 4352, 0);
        }
        public static System.String iH() {
            return hpc[1228] ?? hpd(1228, 4352, 0);
        }
        public static System.String ih() {
            return hpc[1229] ?? hpd(1229, 4352, 0);
        }
        public static System.String iI() {
            return hpc[1230] ?? hpd(1230, 4352, 0);
        }
        public static System.String ii() {
            return hpc[1231] ?? hpd(1231, 4352, 0);
        }
        public static System.String Ij() {
            return hpc[1232] ?? hpd(1232, 4352, 0);
        }
        public static System.String iJ() {
            return hpc[1233] ?? hpd(1233, 4352, 0);
        }
        public static System.String ij() {
            return hpc[1234] ?? hpd(1234, 4352, 0);
        }
        public static System.String IK() {
            return hpc[1235] ?? hpd(1235, 4352, 0);
        }
        public static System.String Ik() {
            return hpc[1236] ?? hpd(1236, 4352, 0);
        }
        public static System.String iK() {
            return hpc[1237] ?? hpd(1237, 4352, 0);
        }
        public static System.String ik() {
            return hpc[1238] ?? hpd(1238, 4352, 0);
        }
        public static System.String IL() {
            return hpc[1239] ?? hpd(1239, 4352, 0);
        }
        public static System.String Il() {
            return hpc[1240] ?? hpd(1240, 4352, 0);
        }
        public static System.String iL() {
            return hpc[1241] ?? hpd(1241, 4352, 0);
        }
        public static System.String il() {
            return hpc[1242] ?? hpd(1242, 4352, 0);
        }
        public static System.String IM() {
            return hpc[1243] ?? hpd(1243, 4352, 0);
        }
        public static System.String Im() {
            return hpc[1244] ?? hpd(1244, 4352, 0);
        }
        public static System.String iM() {
            return hpc[1245] ?? hpd(1245, 4352, 0);
        }
        public static System.String im() {
            return hpc[1246] ?? hpd(1246, 4352, 0);
        }
        public static System.String IN() {
            return hpc[1247] ?? hpd(1247, 4352, 0);
        }
        public static System.String In() {
            return hpc[1248] ?? hpd(1248, 4352, 0);
        }
        public static System.String iN() {
            return hpc[1249] ?? hpd(1249, 4352, 0);
        }
        public static System.String IO() {
            return hpc[1250] ?? hpd(1250, 4352, 0);
        }
        public static System.String Io() {
            return hpc[1251] ?? hpd(1251, 4352, 0);
        }
        public static System.String iO() {
            return hpc[1252] ?? hpd(1252, 4352, 0);
        }
        public static System.String io() {
            return hpc[1253] ?? hpd(1253, 4352, 0);
        }
        public static System.String IP() {
            return hpc[1254] ?? hpd(1254, 4352, 0);
        }
        public static System.String Ip() {
            return hpc[1255] ?? hpd(1255, 4352, 0);
        }
        public static System.String iP() {
            return hpc[1256] ?? hpd(1256, 4352, 0);
        }
        public static System.String ip() {
            return hpc[1257] ?? hpd(1257, 4352, 0);
        }
        public static System.String iQ() {
            return hpc[1258] ?? hpd(1258, 4352, 0);
        }
        public static System.String iq() {
            return hpc[1259] ?? hpd(1259, 4352, 0);
        }
        public static System.String Ir() {
            return hpc[1260] ?? hpd(1260, 4352, 0);
        }
        public static System.String iR() {
            return hpc[1261] ?? hpd(1261, 4352, 0);
        }
        public static System.String ir() {
            return hpc[1262] ?? hpd(1262, 4352, 0);
        }
        public static System.String IS() {
            return hpc[1263] ?? hpd(1263, 4352, 0);
        }
        public static System.String iS() {
            return hpc[1264] ?? hpd(1264, 4352, 0);
        }
        public static System.String iT() {
            return hpc[1265] ?? hpd(1265, 4352, 0);
        }
        public static System.String it() {
            return hpc[1266] ?? hpd(1266, 4352, 0);
        }
        public static System.String iU() {
            return hpc[1267] ?? hpd(1267, 4352, 0);
        }
        public static System.String iu() {
            return hpc[1268] ?? hpd(1268, 4352, 0);
        }
        public static System.String IV() {
            return hpc[1269] ?? hpd(1269, 4352, 0);
        }
        public static System.String Iv() {
            return hpc[1270] ?? hpd(1270, 4352, 0);
        }
        public static System.String iV() {
            return hpc[1271] ?? hpd(1271, 4352, 0);
        }
        public static System.String iv() {
            return hpc[1272] ?? hpd(1272, 4352, 0);
        }
        public static System.String IW() {
            return hpc[1273] ?? hpd(1273, 4352, 0);
        }
        public static System.String Iw() {
            return hpc[1274] ?? hpd(1274, 4352, 0);
        }
        public static System.String IX() {
            return hpc[1275] ?? hpd(1275, 4352, 0);
        }
        public static System.String Ix() {
            return hpc[1276] ?? hpd(1276, 4352, 0);
        }
        public static System.String IY() {
            return hpc[1277] ?? hpd(1277, 4352, 0);
        }
        public static System.String Iy() {
            return hpc[1278] ?? hpd(1278, 4352, 0);
        }
        public static System.String IZ() {
            return hpc[1279] ?? hpd(1279, 4352, 0);
        }
        public static System.String Iz() {
            return hpc[1280] ?? hpd(1280, 4352, 0);
        }
        public static System.String jA() {
            return hpc[1281] ?? hpd(1281, 4352, 0);
        }
        public static System.String ja() {
            return hpc[1282] ?? hpd(1282, 4352, 0);
        }
        public static System.String jB() {
            return hpc[1283] ?? hpd(1283, 4352, 0);
        }
        public static System.String jb() {
            return hpc[1284] ?? hpd(1284, 4352, 0);
        }
        public static System.String jC() {
            return hpc[1285] ?? hpd(1285, 4352, 0);
        }
        public static System.String jc() {
            return hpc[1286] ?? hpd(1286, 4352, 0);
        }
        public static System.String jD() {
            return hpc[1287] ?? hpd(1287, 4352, 0);
        }
        public static System.String jd() {
            return hpc[1288] ?? hpd(1288, 4352, 0);
        }
        public static System.String Je() {
            return hpc[1289] ?? hpd(1289, 4352, 0);
        }
        public static System.String jE() {
            return hpc[1290] ?? hpd(1290, 4352, 0);
        }
        public static System.String je() {
            return hpc[1291] ?? hpd(1291, 4352, 0);
        }
        public static System.String jF() {
            return hpc[1292] ?? hpd(1292, 4352, 0);
        }
        public static System.String jf() {
            return hpc[1293] ?? hpd(1293, 4352, 0);
        }
        public static System.String JG() {
            return hpc[1294] ?? hpd(1294, 4352, 0);
        }
        public static System.String jG() {
            return hpc[1295] ?? hpd(1295, 4352, 0);
        }
        public static System.String jg() {
            return hpc[1296] ?? hpd(1296, 4352, 0);
        }
        public static System.String jH() {
            return hpc[1297] ?? hpd(1297, 4352, 0);
        }
        public static System.String jh() {
            return hpc[1298] ?? hpd(1298, 4352, 0);
        }
        public static System.String jI() {
            return hpc[1299] ?? hpd(1299, 4352, 0);
        }
        public static System.String ji() {
            return hpc[1300] ?? hpd(1300, 4352, 0);
        }
        public static System.String JO() {
            return hpc[1301] ?? hpd(1301, 4352, 0);
        }
        public static System.String Jo() {
            return hpc[1302] ?? hpd(1302, 4352, 0);
        }
        public static System.String JP() {
            return hpc[1303] ?? hpd(1303, 4352, 0);
        }
        public static System.String Jp() {
            return hpc[1304] ?? hpd(1304, 4352, 0);
        }
        public static System.String JQ() {
            return hpc[1305] ?? hpd(1305, 4352, 0);
        }
        public static System.String Jq() {
            return hpc[1306] ?? hpd(1306, 4352, 0);
        }
        public static System.String JR() {
            return hpc[1307] ?? hpd(1307, 4352, 0);
        }
        public static System.String Jr() {
            return hpc[1308] ?? hpd(1308, 4352, 0);
        }
        public static System.String JS() {
            return hpc[1309] ?? hpd(1309, 4352, 0);
        }
        public static System.String Js() {
            return hpc[1310] ?? hpd(1310, 4352, 0);
        }
        public static System.String JT() {
            return hpc[1311] ?? hpd(1311, 4352, 0);
        }
        public static System.String Jt() {
            return hpc[1312] ?? hpd(1312, 4352, 0);
        }
        public static System.String JU() {
            return hpc[1313] ?? hpd(1313, 4352, 0);
        }
        public static System.String Ju() {
            return hpc[1314] ?? hpd(1314, 4352, 0);
        }
        public static System.String JV() {
            return hpc[1315] ?? hpd(1315, 4352, 0);
        }
        public static System.String Jv() {
            return hpc[1316] ?? hpd(1316, 4352, 0);
        }
        public static System.String jV() {
            return hpc[1317] ?? hpd(1317, 4352, 0);
        }
        public static System.String JW() {
            return hpc[1318] ?? hpd(1318, 4352, 0);
        }
        public static System.String Jw() {
            return hpc[1319] ?? hpd(1319, 4352, 0);
        }
        public static System.String JX() {
            return hpc[1320] ?? hpd(1320, 4352, 0);
        }
        public static System.String Jx() {
            return hpc[1321] ?? hpd(1321, 4352, 0);
        }
        public static System.String JY() {
            return hpc[1322] ?? hpd(1322, 4352, 0);
        }
        public static System.String Jy() {
            return hpc[1323] ?? hpd(1323, 4352, 0);
        }
        public static System.String JZ() {
            return hpc[1324] ?? hpd(1324, 4352, 0);
        }
        public static System.String Jz() {
            return hpc[1325] ?? hpd(1325, 4352, 0);
        }
        /// <summary>
        /// KF, KG, KL, Kn, KQ, Kq, kT and Kz take 1326 to 1333: none of the K names has all four
        /// case spellings, yet each takes exactly one slot, so eight names fill eight slots.
        /// </summary>
        public static System.String KF() {
            return hpc[1326] ?? hpd(1326, 4352, 0);
        }
        public static System.String KG() {
            return hpc[1327] ?? hpd(1327, 4352, 0);
        }
        public static System.String KL() {
            return hpc[1328] ?? hpd(1328, 4352, 0);
        }
        public static System.String Kn() {
            return hpc[1329] ?? hpd(1329, 4352, 0);
        }
        public static System.String KQ() {
            return hpc[1330] ?? hpd(1330, 4352, 0);
        }
        public static System.String Kq() {
            return hpc[1331] ?? hpd(1331, 4352, 0);
        }
        public static System.String kT() {
            return hpc[1332] ?? hpd(1332, 4352, 0);
        }
        public static System.String Kz() {
            return hpc[1333] ?? hpd(1333, 4352, 0);
        }
        /// <summary>
        /// lJ at 1334 begins a stretch up to Zc at 1409 where names appear mostly singly or in
        /// pairs, such as Mc, mD and ME, still in case-insensitive order and still one slot each.
        /// </summary>
        public static System.String lJ() {
            return hpc[1334] ?? hpd(1334, 4352, 0);
        }
        public static System.String Mc() {
            return hpc[1335] ?? hpd(1335, 4352, 0);
        }
        public static System.String mD() {
            return hpc[1336] ?? hpd(1336, 4352, 0);
        }
        public static System.String ME() {
            return hpc[1337] ?? hpd(1337, 4352, 0);
        }
        public static System.String MO() {
            return hpc[1338] ?? hpd(1338, 4352, 0);
        }
        public static System.String MP() {
            return hpc[1339] ?? hpd(1339, 4352, 0);
        }
        public static System.String Mp() {
            return hpc[1340] ?? hpd(1340, 4352, 0);
        }
        public static System.String Mq() {
            return hpc[1341] ?? hpd(1341, 4352, 0);
        }
        public static System.String MR() {
            return hpc[1342] ?? hpd(1342, 4352, 0);
        }
        public static System.String NH() {
            return hpc[1343] ?? hpd(1343, 4352, 0);
        }
        public static System.String nt() {
            return hpc[1344] ?? hpd(1344, 4352, 0);
        }
        public static System.String nu() {
            return hpc[1345] ?? hpd(1345, 4352, 0);
        }
        public static System.String nY() {
            return hpc[1346] ?? hpd(1346, 4352, 0);
        }
        public static System.String oJ() {
            return hpc[1347] ?? hpd(1347, 4352, 0);
        }
        public static System.String OL() {
            return hpc[1348] ?? hpd(1348, 4352, 0);
        }
        public static System.String On() {
            return hpc[1349] ?? hpd(1349, 4352, 0);
        }
        public static System.String pM() {
            return hpc[1350] ?? hpd(1350, 4352, 0);
        }
        public static System.String pm() {
            return hpc[1351] ?? hpd(1351, 4352, 0);
        }
        /// <summary>
        /// rb, rC, rc, rD, rd, rE, re, rF and rG take 1352 to 1360; where both spellings of a
        /// letter exist, the capital one comes first, as rC before rc.
        /// </summary>
        public static System.String rb() {
            return hpc[1352] ?? hpd(1352, 4352, 0);
        }
        public static System.String rC() {
            return hpc[1353] ?? hpd(1353, 4352, 0);
        }
        public static System.String rc() {
            return hpc[1354] ?? hpd(1354, 4352, 0);
        }
        public static System.String rD() {
            return hpc[1355] ?? hpd(1355, 4352, 0);
        }
        public static System.String rd() {
            return hpc[1356] ?? hpd(1356, 4352, 0);
        }
        public static System.String rE() {
            return hpc[1357] ?? hpd(1357, 4352, 0);
        }
        public static System.String re() {
            return hpc[1358] ?? hpd(1358, 4352, 0);
        }
        public static System.String rF() {
            return hpc[1359] ?? hpd(1359, 4352, 0);
        }
        public static System.String rG() {
            return hpc[1360] ?? hpd(1360, 4352, 0);
        }
        public static System.String Rj() {
            return hpc[1361] ?? hpd(1361, 4352, 0);
        }
        public static System.String rj() {
            return hpc[1362] ?? hpd(1362, 4352, 0);
        }
        public static System.String sm() {
            return hpc[1363] ?? hpd(1363, 4352, 0);
        }
        public static System.String SN() {
            return hpc[1364] ?? hpd(1364, 4352, 0);
        }
        public static System.String sN() {
            return hpc[1365] ?? hpd(1365, 4352, 0);
        }
        public static System.String sn() {
            return hpc[1366] ?? hpd(1366, 4352, 0);
        }
        public static System.String sO() {
            return hpc[1367] ?? hpd(1367, 4352, 0);
        }
        /// <summary>
        /// so reads 1368, with sO just above it at 1367; ignoring case the two are identical, so
        /// uppercase-first order decides which comes first, as in the other pairs.
        /// </summary>
        public static System.String so() {
            return hpc[1368] ?? hpd(1368, 4352, 0);
        }
        public static System.String St() {
            return hpc[1369] ?? hpd(1369, 4352, 0);
        }
        public static System.String SU() {
            return hpc[1370] ?? hpd(1370, 4352, 0);
        }
        public static System.String Sw() {
            return hpc[1371] ?? hpd(1371, 4352, 0);
        }
        public static System.String SX() {
            return hpc[1372] ?? hpd(1372, 4352, 0);
        }
        /// <summary>
        /// Uw, vW, vw, vX, vx and vY take 1373 to 1378; the u names have only this single entry,
        /// while the v names form the usual capital-first pairs.
        /// </summary>
        public static System.String Uw() {
            return hpc[1373] ?? hpd(1373, 4352, 0);
        }
        public static System.String vW() {
            return hpc[1374] ?? hpd(1374, 4352, 0);
        }
        public static System.String vw() {
            return hpc[1375] ?? hpd(1375, 4352, 0);
        }
        public static System.String vX() {
            return hpc[1376] ?? hpd(1376, 4352, 0);
        }
        public static System.String vx() {
            return hpc[1377] ?? hpd(1377, 4352, 0);
        }
        public static System.String vY() {
            return hpc[1378] ?? hpd(1378, 4352, 0);
        }
        public static System.String WD() {
            return hpc[1379] ?? hpd(1379, 4352, 0);
        }
        public static System.String Wd() {
            return hpc[1380] ?? hpd(1380, 4352, 0);
        }
        public static System.String wl() {
            return hpc[1381] ?? hpd(1381, 4352, 0);
        }
        public static System.String wM() {
            return hpc[1382] ?? hpd(1382, 4352, 0);
        }
        public static System.String wu() {
            return hpc[1383] ?? hpd(1383, 4352, 0);
        }
        public static System.String wZ() {
            return hpc[1384] ?? hpd(1384, 4352, 0);
        }
        /// <summary>
        /// xX at 1385 is the only x name; the Y names from YA at 1386 follow without a gap.
        /// </summary>
        public static System.String xX() {
            return hpc[1385] ?? hpd(1385, 4352, 0);
        }
        /// <summary>
        /// YA to YG and then yh to yk take 1386 to 1405; YO, yQ and Yr follow at 1406 to 1408, and
        /// Zc and zL at 1409 and 1410 are the last names placed in alphabetical order.
        /// </summary>
        public static System.String YA() {
            return hpc[1386] ?? hpd(1386, 4352, 0);
        }
        public static System.String Ya() {
            return hpc[1387] ?? hpd(1387, 4352, 0);
        }
        public static System.String YB() {
            return hpc[1388] ?? hpd(1388, 4352, 0);
        }
        public static System.String Yb() {
            return hpc[1389] ?? hpd(1389, 4352, 0);
        }
        public static System.String YC() {
            return hpc[1390] ?? hpd(1390, 4352, 0);
        }
        public static System.String Yc() {
            return hpc[1391] ?? hpd(1391, 4352, 0);
        }
        public static System.String YD() {
            return hpc[1392] ?? hpd(1392, 4352, 0);
        }
        public static System.String Yd() {
            return hpc[1393] ?? hpd(1393, 4352, 0);
        }
        public static System.String YE() {
            return hpc[1394] ?? hpd(1394, 4352, 0);
        }
        public static System.String Ye() {
            return hpc[1395] ?? hpd(1395, 4352, 0);
        }
        public static System.String YF() {
            return hpc[1396] ?? hpd(1396, 4352, 0);
        }
        public static System.String Yf() {
            return hpc[1397] ?? hpd(1397, 4352, 0);
        }
        public static System.String YG() {
            return hpc[1398] ?? hpd(1398, 4352, 0);
        }
        public static System.String yh() {
            return hpc[1399] ?? hpd(1399, 4352, 0);
        }
        public static System.String yI() {
            return hpc[1400] ?? hpd(1400, 4352, 0);
        }
        public static System.String yi() {
            return hpc[1401] ?? hpd(1401, 4352, 0);
        }
        public static System.String yJ() {
            return hpc[1402] ?? hpd(1402, 4352, 0);
        }
        public static System.String yj() {
            return hpc[1403] ?? hpd(1403, 4352, 0);
        }
        public static System.String yK() {
            return hpc[1404] ?? hpd(1404, 4352, 0);
        }
        public static System.String yk() {
            return hpc[1405] ?? hpd(1405, 4352, 0);
        }
        public static System.String YO() {
            return hpc[1406] ?? hpd(1406, 4352, 0);
        }
        public static System.String yQ() {
            return hpc[1407] ?? hpd(1407, 4352, 0);
        }
        public static System.String Yr() {
            return hpc[1408] ?? hpd(1408, 4352, 0);
        }
        public static System.String Zc() {
            return hpc[1409] ?? hpd(1409, 4352, 0);
        }
        public static System.String zL() {
            return hpc[1410] ?? hpd(1410, 4352, 0);
        }
        /// <summary>
        /// Jn at 1411 breaks the alphabetical order: it comes after zL although j sorts before z,
        /// so from here on the alphabet no longer predicts a name's place. Its slot still follows
        /// the declaration order: 355 + 1056 = 1411.
        /// </summary>
        public static System.String Jn() {
            return hpc[1411] ?? hpd(1411, 4352, 0);
        }
        /// <summary>
        /// aVj opens an aV group at 1412, placed after Jn rather than among the other a names; only
        /// the number in the body tells where each of these accessors reads in hpc.
        /// </summary>
        public static System.String aVj() {
            return hpc[1412] ?? hpd(1412, 4352, 0);
        }
        public static System.String aVJ() {
            return hpc[1413] ?? hpd(1413, 4352, 0);
        }
        public static System.String aVK() {
            return hpc[1414] ?? hpd(1414, 4352, 0);
        }
        public static System.String aVk() {
            return hpc[1415] ?? hpd(1415, 4352, 0);
        }
        public static System.String aVL() {
            return hpc[1416] ?? hpd(1416, 4352, 0);
        }
        public static System.String aVl() {
            return hpc[1417] ?? hpd(1417, 4352, 0);
        }
        public static System.String aVM() {
            return hpc[1418] ?? hpd(1418, 4352, 0);
        }
        public static System.String aVm() {
            return hpc[1419] ?? hpd(1419, 4352, 0);
        }
        /// <summary>
        /// EC at 1420 sits inside the aV group, between aVm at 1419 and aVE at 1421, so the aV
        /// names do not form one contiguous range: aVj to aVm take 1412 to 1419, and aVE to aVi
        /// take 1421 to 1430.
        /// </summary>
        public static System.String EC() {
            return hpc[1420] ?? hpd(1420, 4352, 0);
        }
        public static System.String aVE() {
            return hpc[1421] ?? hpd(1421, 4352, 0);
        }
        public static System.String aVe() {
            return hpc[1422] ?? hpd(1422, 4352, 0);
        }
        public static System.String aVF() {
            return hpc[1423] ?? hpd(1423, 4352, 0);
        }
        public static System.String aVf() {
            return hpc[1424] ?? hpd(1424, 4352, 0);
        }
        public static System.String aVG() {
            return hpc[1425] ?? hpd(1425, 4352, 0);
        }
        public static System.String aVg() {
            return hpc[1426] ?? hpd(1426, 4352, 0);
        }
        public static System.String aVH() {
            return hpc[1427] ?? hpd(1427, 4352, 0);
        }
        public static System.String aVh() {
            return hpc[1428] ?? hpd(1428, 4352, 0);
        }
        public static System.String aVI() {
            return hpc[1429] ?? hpd(1429, 4352, 0);
        }
        public static System.String aVi() {
            return hpc[1430] ?? hpd(1430, 4352, 0);
        }
        /// <summary>
        /// lr at 1431 and the three accessors after it, BBk, BlM and aSn, take 1431 to 1434 one at
        /// a time, each away from its alphabetical neighbours.
        /// </summary>
        public static System.String lr() {
            return hpc[1431] ?? hpd(1431, 4352, 0);
        }
        /// <summary>
        /// BBk reads 1432, so a search for the BB names by the slot range 996 to 1002 misses it;
        /// finding every member of a name family means searching by name, not by position.
        /// </summary>
        public static System.String BBk() {
            return hpc[1432] ?? hpd(1432, 4352, 0);
        }
        /// <summary>
        /// BlM reads 1433, while BLM reads 1055 and BLm 1056; the three differ only in case but sit
        /// up to 378 slots apart, so a case slip between them jumps from the middle of the table to
        /// its end.
        /// </summary>
        public static System.String BlM() {
            return hpc[1433] ?? hpd(1433, 4352, 0);
        }
        /// <summary>
        /// aSn is the last parameterless accessor, at 1434; its case variants aSN, asN and asn read
        /// 823 to 825, so the four spellings span 611 slots. 1434 is one below the highest valid
        /// index.
        /// </summary>
        public static System.String aSn() {
            return hpc[1434] ?? hpd(1434, 4352, 0);
        }
        /// <summary>
        /// baa takes two parameters, a and b, but its body reads neither: baa("x", 7) and baa(null,
        /// 0) both return the element at 1435, or hpd(1435, 4352, 0) when it is null. A method
        /// named baa inside the namespace baa compiles, since one is a member of cal and the other
        /// a namespace.
        /// </summary>
        public static System.String baa(System.String a, System.Int32 b) {
            // Slot 1435 is hpc.Length - 1 for the 1436-element table, the highest index that can
            // be read; baa is the only accessor here with parameters, yet it reaches its slot in
            // the same way as the others.
            return hpc[1435] ?? hpd(1435, 4352, 0);
        }
    }
}
