/*
 * Builds a static registry of icon fonts that maps readable icon keys to glyph characters and to
 * per-platform font family strings. FontIconCollections fills three dictionaries in its static
 * constructor. Each key in them is a prefix plus a hyphenated name. FontIconDefinitions wraps each
 * dictionary in a FontIconDefinition together with that prefix and a platform-keyed FontFamily
 * table. The first read of FontIconDefinitions.Definitions runs its static constructor, which
 * reads FontIconCollections and so runs that type's static constructor first. A key such as
 * "th-add" looked up in a definition's Icons gives the character to draw, and FontFamily picked by
 * platform name gives the font that holds it.
 */
using Fenmetor.BribeTec.Client.Core;

using System.Collections.Generic;

namespace Fenmetor.BribeTec.Client.Views.CustomControls
{
    /// <summary>
    /// Holds the fixed list of icon font definitions, built once by the static constructor. The
    /// list is a plain mutable List, so code elsewhere could add to or change it after startup.
    /// </summary>
    public static class FontIconDefinitions
    {
        /// <summary>
        /// Runs once, before the first access to Definitions. If any dictionary Add here or in
        /// FontIconCollections throws, the type fails to initialize and every later access throws
        /// TypeInitializationException.
        /// </summary>
        static FontIconDefinitions()
        {
            // List order is insertion order: legacy, then standard, then service, so index 0 is
            // the "thl" definition.
            Definitions = new List<FontIconDefinition>();
            // Each FontFamily table is keyed by the platform names Android, iOS and UWP. The
            // Android and UWP values name a font file and then, after '#', a family name, while
            // the iOS value is a bare name without an extension. The prefix "thl" must equal the
            // one passed to RegisterTeamhubLegacyIcons, because every icon key is built from that
            // prefix.
            Definitions.Add(new FontIconDefinition("Teamhub Legacy Icons", "thl", new Dictionary<string, string>()
            {
                { "Android", "teamhub-legacy-icons.ttf#Teamhub Legacy Icons" },
                { "iOS", "teamhub-legacy-icons" },
                { "UWP", "/Assets/Fonts/teamhub-legacy-icons.ttf#Teamhub-Legacy-Icons" }
            }, FontIconCollections.TeamhubLegacyIcons));
            // Reading FontIconCollections.TeamhubIcons passes the same dictionary instance that
            // FontIconCollections exposes, not a copy. A change made through either reference
            // shows in both.
            Definitions.Add(new FontIconDefinition("Teamhub Icons", "th", new Dictionary<string, string>()
            {
                { "Android", "teamhub-icons.ttf#Teamhub Icons" },
                { "iOS", "teamhub-icons" },
                { "UWP", "/Assets/Fonts/teamhub-icons.ttf#Teamhub-Icons" }
            }, FontIconCollections.TeamhubIcons));
            // The UWP family name after '#' is hyphenated, unlike the Android one, so each
            // platform's string has to be edited on its own when a font changes.
            Definitions.Add(new FontIconDefinition("Teamhub Service Icons", "ths", new Dictionary<string, string>()
            {
                { "Android", "teamhub-service-icons.ttf#Teamhub Service Icons" },
                { "iOS", "teamhub-service-icons" },
                { "UWP", "/Assets/Fonts/teamhub-service-icons.ttf#Teamhub-Service-Icons" }
            }, FontIconCollections.TeamhubServiceIcons));
        }

        /// <summary>
        /// Getter-only, so the list reference can't be replaced, but the IList it returns still
        /// allows Add and Remove.
        /// </summary>
        public static IList<FontIconDefinition> Definitions { get; }
    }

    /// <summary>
    /// Groups one icon font's display name, key prefix, platform-to-family table and key-to-glyph
    /// table. Setters are private, so only the constructors assign the properties, though the
    /// dictionaries they hold stay mutable.
    /// </summary>
    public class FontIconDefinition
    {
        /// <summary>
        /// Starts with empty FontFamily and Icons dictionaries, so the definition names no font and
        /// resolves no icon until entries are added to them.
        /// </summary>
        public FontIconDefinition(string name, string prefix)
        {
            this.Name = name;
            this.Prefix = prefix;
            this.FontFamily = new Dictionary<string, string>();
            this.Icons = new Dictionary<string, char>();
        }

        /// <summary>
        /// Keeps the given fontFamily reference as is, with an empty Icons table; a null argument
        /// is stored as null.
        /// </summary>
        public FontIconDefinition(string name, string prefix, Dictionary<string, string> fontFamily)
        {
            this.Name = name;
            this.Prefix = prefix;
            this.FontFamily = fontFamily;
            this.Icons = new Dictionary<string, char>();
        }

        /// <summary>
        /// FontIconDefinitions uses this overload for all three fonts. Both dictionaries are kept
        /// by reference, so each built-in definition's Icons is the very dictionary held by
        /// FontIconCollections.
        /// </summary>
        public FontIconDefinition(string name, string prefix, Dictionary<string, string> fontFamily, Dictionary<string, char> icons)
        {
            this.Name = name;
            this.Prefix = prefix;
            this.FontFamily = fontFamily;
            this.Icons = icons;
        }

        public string Name { get; private set; }
        /// <summary>
        /// Should match the start of every key in Icons, as "th" does for "th-add"; the class
        /// doesn't check this.
        /// </summary>
        public string Prefix { get; private set; }
        /// <summary>
        /// Keys are platform names; the values are the font family strings listed in
        /// FontIconDefinitions.
        /// </summary>
        public Dictionary<string, string> FontFamily { get; private set; }
        /// <summary>
        /// Maps a full prefixed key to one UTF-16 char. That char shows the intended glyph only
        /// when drawn with the matching font from FontFamily.
        /// </summary>
        public Dictionary<string, char> Icons { get; private set; }
    }

    /// <summary>
    /// Builds the three key-to-glyph dictionaries once and exposes them as the same mutable
    /// instances the definitions hold.
    /// </summary>
    public static class FontIconCollections
    {
        /// <summary>
        /// Allocates all three dictionaries before any Register call, because each Register method
        /// adds straight into the dictionary it is given and would throw NullReferenceException on
        /// a null one.
        /// </summary>
        static FontIconCollections()
        {
            TeamhubIcons = new Dictionary<string, char>();
            TeamhubLegacyIcons = new Dictionary<string, char>();
            TeamhubServiceIcons = new Dictionary<string, char>();

            // These prefixes are repeated literally in FontIconDefinitions. Changing only one side
            // leaves keys such as "thl-refund" under a definition whose Prefix no longer matches
            // them.
            RegisterTeamhubLegacyIcons(TeamhubLegacyIcons, "thl");
            RegisterTeamhubIcons(TeamhubIcons, "th");
            RegisterTeamhubServiceIcons(TeamhubServiceIcons, "ths");
        }

        /// <summary>
        /// Assigned only in the static constructor; the dictionaries themselves stay writable.
        /// </summary>
        public static Dictionary<string, char> TeamhubIcons { get; }
        public static Dictionary<string, char> TeamhubLegacyIcons { get; }
        public static Dictionary<string, char> TeamhubServiceIcons { get; }

        private static void RegisterTeamhubLegacyIcons(Dictionary<string, char> collection, string prefix)
        {
            // Code points rise by one from U+E000 in the order listed, ending at U+E074. A new
            // entry needs the code point the font file assigns to that glyph, not just the next
            // free value.
            collection.Add($"{prefix}-refund", '\ue000');
            collection.Add($"{prefix}-post-stamp", '\ue001');
            collection.Add($"{prefix}-credit-card-1", '\ue002');
            collection.Add($"{prefix}-cleaning-1", '\ue003');
            collection.Add($"{prefix}-payment-1", '\ue004');
            collection.Add($"{prefix}-people", '\ue005');
            collection.Add($"{prefix}-personalexpense", '\ue006');
            collection.Add($"{prefix}-presentation", '\ue007');
            collection.Add($"{prefix}-previous-billing", '\ue008');
            collection.Add($"{prefix}-previous-billing-1", '\ue009');
            collection.Add($"{prefix}-user-questionmark", '\ue00a');
            collection.Add($"{prefix}-user-star", '\ue00b');
            collection.Add($"{prefix}-users-envelope", '\ue00c');
            collection.Add($"{prefix}-users-questionmark", '\ue00d');
            collection.Add($"{prefix}-eye-interface", '\ue00e');
            collection.Add($"{prefix}-walk-in", '\ue00f');
            collection.Add($"{prefix}-warning", '\ue010');
            collection.Add($"{prefix}-work-station", '\ue011');
            collection.Add($"{prefix}-previous-billing-2", '\ue012');
            collection.Add($"{prefix}-primary-contact", '\ue013');
            collection.Add($"{prefix}-pushpin", '\ue014');
            collection.Add($"{prefix}-recurring", '\ue015');
            collection.Add($"{prefix}-remove", '\ue016');
            collection.Add($"{prefix}-round-done-button", '\ue017');
            collection.Add($"{prefix}-sad", '\ue018');
            collection.Add($"{prefix}-send-information", '\ue019');
            collection.Add($"{prefix}-show-detail", '\ue01a');
            collection.Add($"{prefix}-sign", '\ue01b');
            collection.Add($"{prefix}-smile", '\ue01c');
            collection.Add($"{prefix}-star", '\ue01d');
            collection.Add($"{prefix}-star-filled", '\ue01e');
            collection.Add($"{prefix}-sun", '\ue01f');
            collection.Add($"{prefix}-target", '\ue020');
            collection.Add($"{prefix}-tool", '\ue021');
            collection.Add($"{prefix}-training", '\ue022');
            collection.Add($"{prefix}-trajectory", '\ue023');
            collection.Add($"{prefix}-trash", '\ue024');
            collection.Add($"{prefix}-up-arrows-couple", '\ue025');
            collection.Add($"{prefix}-user-flag", '\ue026');
            collection.Add($"{prefix}-user-info", '\ue027');
            collection.Add($"{prefix}-meeting-room", '\ue028');
            collection.Add($"{prefix}-office", '\ue029');
            collection.Add($"{prefix}-optional", '\ue02a');
            collection.Add($"{prefix}-package-transport", '\ue02b');
            collection.Add($"{prefix}-payment", '\ue02c');
            collection.Add($"{prefix}-add-attachment", '\ue02d');
            collection.Add($"{prefix}-add-billing-item", '\ue02e');
            collection.Add($"{prefix}-add-contact", '\ue02f');
            collection.Add($"{prefix}-add-supplier", '\ue030');
            collection.Add($"{prefix}-agenda", '\ue031');
            collection.Add($"{prefix}-big-smile", '\ue032');
            collection.Add($"{prefix}-billing", '\ue033');
            collection.Add($"{prefix}-book", '\ue034');
            collection.Add($"{prefix}-box", '\ue035');
            collection.Add($"{prefix}-briefcase", '\ue036');
            collection.Add($"{prefix}-calendar-check", '\ue037');
            collection.Add($"{prefix}-calendar-edit", '\ue038');
            collection.Add($"{prefix}-calendar-full", '\ue039');
            collection.Add($"{prefix}-calendar-time-off", '\ue03a');
            collection.Add($"{prefix}-car", '\ue03b');
            collection.Add($"{prefix}-cart", '\ue03c');
            collection.Add($"{prefix}-cart-1", '\ue03d');
            collection.Add($"{prefix}-chart-bars", '\ue03e');
            collection.Add($"{prefix}-check", '\ue03f');
            collection.Add($"{prefix}-check-calendar", '\ue040');
            collection.Add($"{prefix}-checklist", '\ue041');
            collection.Add($"{prefix}-chevron-down-circle", '\ue042');
            collection.Add($"{prefix}-chevron-left-circle", '\ue043');
            collection.Add($"{prefix}-chevron-right-circle", '\ue044');
            collection.Add($"{prefix}-chevron-up-circle", '\ue045');
            collection.Add($"{prefix}-clear", '\ue046');
            collection.Add($"{prefix}-clock", '\ue047');
            collection.Add($"{prefix}-clock-1", '\ue048');
            collection.Add($"{prefix}-copy", '\ue049');
            collection.Add($"{prefix}-dashboard", '\ue04a');
            collection.Add($"{prefix}-directsale", '\ue04b');
            collection.Add($"{prefix}-envelope", '\ue04c');
            collection.Add($"{prefix}-exit", '\ue04d');
            collection.Add($"{prefix}-file", '\ue04e');
            collection.Add($"{prefix}-file-add", '\ue04f');
            collection.Add($"{prefix}-file-edit", '\ue050');
            collection.Add($"{prefix}-file-empty", '\ue051');
            collection.Add($"{prefix}-filter-fill", '\ue052');
            collection.Add($"{prefix}-handshake", '\ue053');
            collection.Add($"{prefix}-inbox", '\ue054');
            collection.Add($"{prefix}-language", '\ue055');
            collection.Add($"{prefix}-login", '\ue056');
            collection.Add($"{prefix}-lounge-chair", '\ue057');
            collection.Add($"{prefix}-folder", '\ue058');
            collection.Add($"{prefix}-question-circle", '\ue059');
            collection.Add($"{prefix}-check-circle", '\ue05a');
            collection.Add($"{prefix}-star-empty", '\ue05b');
            collection.Add($"{prefix}-users", '\ue05c');
            collection.Add($"{prefix}-user", '\ue05d');
            collection.Add($"{prefix}-sort-amount-asc", '\ue05e');
            collection.Add($"{prefix}-filter-outline", '\ue05f');
            collection.Add($"{prefix}-home", '\ue060');
            collection.Add($"{prefix}-info", '\ue061');
            collection.Add($"{prefix}-info-1", '\ue062');
            collection.Add($"{prefix}-magnifier", '\ue063');
            collection.Add($"{prefix}-cog", '\ue064');
            collection.Add($"{prefix}-contact", '\ue065');
            collection.Add($"{prefix}-cross", '\ue066');
            collection.Add($"{prefix}-chevron-right", '\ue067');
            collection.Add($"{prefix}-carret", '\ue068');
            collection.Add($"{prefix}-arrow-right", '\ue069');
            collection.Add($"{prefix}-arrow-up", '\ue06a');
            collection.Add($"{prefix}-apartment", '\ue06b');
            collection.Add($"{prefix}-arrow", '\ue06c');
            collection.Add($"{prefix}-arrow-down", '\ue06d');
            collection.Add($"{prefix}-arrow-left", '\ue06e');
            collection.Add($"{prefix}-arrow-circle-right", '\ue06f');
            collection.Add($"{prefix}-add", '\ue070');
            collection.Add($"{prefix}-carret-down", '\ue071');
            collection.Add($"{prefix}-carret-left", '\ue072');
            collection.Add($"{prefix}-carret-right", '\ue073');
            collection.Add($"{prefix}-carret-up", '\ue074');
        }

        private static void RegisterTeamhubIcons(Dictionary<string, char> collection, string prefix)
        {
            collection.Add($"{prefix}-headphones", '\ue000');
            collection.Add($"{prefix}-education", '\ue001');
            collection.Add($"{prefix}-presentation", '\ue002');
            collection.Add($"{prefix}-video-conference", '\ue003');
            collection.Add($"{prefix}-cleaning", '\ue004');
            collection.Add($"{prefix}-building", '\ue005');
            collection.Add($"{prefix}-wrench", '\ue006');
            collection.Add($"{prefix}-approve-invoice", '\ue007');
            collection.Add($"{prefix}-bill", '\ue008');
            collection.Add($"{prefix}-computer", '\ue009');
            collection.Add($"{prefix}-ports", '\ue00a');
            collection.Add($"{prefix}-stationery", '\ue00b');
            collection.Add($"{prefix}-parked-car", '\ue00c');
            collection.Add($"{prefix}-kitchen", '\ue00d');
            collection.Add($"{prefix}-server", '\ue00e');
            collection.Add($"{prefix}-desktop", '\ue00f');
            collection.Add($"{prefix}-writing", '\ue010');
            collection.Add($"{prefix}-plug", '\ue011');
            collection.Add($"{prefix}-sketch", '\ue012');
            collection.Add($"{prefix}-passage-of-time", '\ue013');
            collection.Add($"{prefix}-catering", '\ue014');
            collection.Add($"{prefix}-cutlery", '\ue015');
            collection.Add($"{prefix}-catering-1", '\ue016');
            collection.Add($"{prefix}-telephone", '\ue017');
            collection.Add($"{prefix}-meeting", '\ue018');
            collection.Add($"{prefix}-checkmark", '\ue019');
            collection.Add($"{prefix}-line-remove", '\ue01a');
            collection.Add($"{prefix}-pencil-create", '\ue01b');
            collection.Add($"{prefix}-building-o", '\ue01c');
            collection.Add($"{prefix}-times-circle", '\ue01d');
            collection.Add($"{prefix}-square", '\ue01e');
            collection.Add($"{prefix}-check-square", '\ue01f');
            collection.Add($"{prefix}-credit-card-2", '\ue020');
            collection.Add($"{prefix}-times", '\ue021');
            collection.Add($"{prefix}-promotions", '\ue022');
            collection.Add($"{prefix}-pay", '\ue023');
            collection.Add($"{prefix}-remove", '\ue024');
            collection.Add($"{prefix}-credit-card", '\ue025');
            collection.Add($"{prefix}-plant", '\ue026');
            collection.Add($"{prefix}-invoice", '\ue027');
            collection.Add($"{prefix}-add", '\ue028');
            // Code points jump from U+E028 to U+E900 here. Lookups go by key, so the gap has no
            // effect on the dictionary.
            collection.Add($"{prefix}-carbuilding-background", '\ue900');
            collection.Add($"{prefix}-carbuilding", '\ue901');
            collection.Add($"{prefix}-users-background", '\ue902');
            collection.Add($"{prefix}-users", '\ue903');
            collection.Add($"{prefix}-id-card-background", '\ue904');
            collection.Add($"{prefix}-id-card", '\ue905');
        }

        /// <summary>
        /// Service icons with prefix "ths". U+E000 here is "ths-room-key", while the same code
        /// point is "thl-refund" and "th-headphones" in the other sets. A char only means something
        /// together with its own font.
        /// </summary>
        private static void RegisterTeamhubServiceIcons(Dictionary<string, char> collection, string prefix)
        {
            collection.Add($"{prefix}-room-key", '\ue000');
            collection.Add($"{prefix}-drawers", '\ue001');
            collection.Add($"{prefix}-customer", '\ue002');
            collection.Add($"{prefix}-video-conference", '\ue003');
            collection.Add($"{prefix}-coffee-cup", '\ue004');
            collection.Add($"{prefix}-lounge-chair", '\ue005');
            collection.Add($"{prefix}-continuous", '\ue006');
            collection.Add($"{prefix}-sprout", '\ue007');
            collection.Add($"{prefix}-food", '\ue008');
            collection.Add($"{prefix}-bellboy", '\ue009');
            collection.Add($"{prefix}-printer", '\ue00a');
            collection.Add($"{prefix}-invoice-1", '\ue00b');
            collection.Add($"{prefix}-courier", '\ue00c');
            collection.Add($"{prefix}-talk", '\ue00d');
            collection.Add($"{prefix}-calendar", '\ue00e');
            collection.Add($"{prefix}-phone-call", '\ue00f');
            collection.Add($"{prefix}-timetable", '\ue010');
            collection.Add($"{prefix}-city", '\ue011');
            collection.Add($"{prefix}-projector", '\ue012');
            collection.Add($"{prefix}-log-out", '\ue013');
            collection.Add($"{prefix}-idea", '\ue014');
            collection.Add($"{prefix}-life", '\ue015');
            collection.Add($"{prefix}-computer", '\ue016');
            collection.Add($"{prefix}-jug", '\ue017');
            collection.Add($"{prefix}-sanction", '\ue018');
            collection.Add($"{prefix}-powerpoint", '\ue019');
            collection.Add($"{prefix}-talk-1", '\ue01a');
            collection.Add($"{prefix}-credit-card", '\ue01b');
            collection.Add($"{prefix}-team", '\ue01c');
            collection.Add($"{prefix}-ethernet", '\ue01d');
            collection.Add($"{prefix}-desk-1", '\ue01e');
            collection.Add($"{prefix}-cleaning", '\ue01f');
            collection.Add($"{prefix}-helmet", '\ue020');
            collection.Add($"{prefix}-screwdriver", '\ue021');
            collection.Add($"{prefix}-table", '\ue022');
            collection.Add($"{prefix}-paperclip", '\ue023');
            collection.Add($"{prefix}-car", '\ue024');
            collection.Add($"{prefix}-tag", '\ue025');
            collection.Add($"{prefix}-card", '\ue026');
            collection.Add($"{prefix}-flower", '\ue027');
            collection.Add($"{prefix}-post-stamp", '\ue028');
            collection.Add($"{prefix}-package", '\ue029');
            collection.Add($"{prefix}-refund", '\ue02a');
            collection.Add($"{prefix}-price-tag", '\ue02b');
            collection.Add($"{prefix}-shopping-bag", '\ue02c');
            collection.Add($"{prefix}-funds", '\ue02d');
            collection.Add($"{prefix}-sign", '\ue02e');
            collection.Add($"{prefix}-invoice-2", '\ue02f');
            collection.Add($"{prefix}-warehouse", '\ue030');
            collection.Add($"{prefix}-tax", '\ue031');
            collection.Add($"{prefix}-desk", '\ue032');
            collection.Add($"{prefix}-list", '\ue033');
            // Last service entry, so this set holds 53 keys, U+E000 through U+E034 with no gaps.
            collection.Add($"{prefix}-storm", '\ue034');
        }
    }
}
