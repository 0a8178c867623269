/*
 * Lookup tables that hand back readable values. Each Strings and Constants property returns its
 * own member name through nameof, StringTable returns an id's decimal text, and ConstantDecoder
 * returns the id itself as an int or a float. Every member is a pure expression with no state, so
 * call order and repeated calls never change a result.
 */
namespace vBot
{
    /// <summary>
    /// Stand-in for the program's string resource, whose values are not in the sources: each
    /// entry hands back its own name.
    /// </summary>
    internal static class Strings
    {
        /// <summary>
        /// nameof yields only the member's own identifier, so this returns exactly
        /// "Main_LoginAsync_CredentialsSaved"; every entry below follows the same pattern.
        /// </summary>
        internal static string Main_LoginAsync_CredentialsSaved => nameof(Main_LoginAsync_CredentialsSaved);
        internal static string Main_LoginAsync_DefaultReason => nameof(Main_LoginAsync_DefaultReason);
        internal static string Main_LoginAsync_Failed => nameof(Main_LoginAsync_Failed);
        internal static string Main_LoginAsync_FailedPrefix => nameof(Main_LoginAsync_FailedPrefix);
        internal static string Main_LoginAsync_MessageA => nameof(Main_LoginAsync_MessageA);
        internal static string Main_LoginAsync_MessageB => nameof(Main_LoginAsync_MessageB);
        internal static string Main_LoginAsync_Pending => nameof(Main_LoginAsync_Pending);
        internal static string Main_LoginAsync_ReasonA => nameof(Main_LoginAsync_ReasonA);
        internal static string Main_LoginAsync_ReasonB => nameof(Main_LoginAsync_ReasonB);
        internal static string Main_LoginAsync_ReasonC => nameof(Main_LoginAsync_ReasonC);
        internal static string Main_LoginAsync_ReasonD => nameof(Main_LoginAsync_ReasonD);
        internal static string Main_LoginAsync_Started => nameof(Main_LoginAsync_Started);
        internal static string Main_LoginAsync_StatusA => nameof(Main_LoginAsync_StatusA);
        internal static string Main_LoginAsync_StatusB => nameof(Main_LoginAsync_StatusB);
        internal static string Main_LoginAsync_StatusC1 => nameof(Main_LoginAsync_StatusC1);
        internal static string Main_LoginAsync_StatusC2 => nameof(Main_LoginAsync_StatusC2);
        internal static string Main_LoginAsync_StatusD1 => nameof(Main_LoginAsync_StatusD1);
        internal static string Main_LoginAsync_StatusD2 => nameof(Main_LoginAsync_StatusD2);
        internal static string Main_LoginAsync_TitlePrefix => nameof(Main_LoginAsync_TitlePrefix);
        internal static string Main_LoginAsync_TitleSeparator => nameof(Main_LoginAsync_TitleSeparator);
        internal static string Main_LoginAsync_TitleSuffix => nameof(Main_LoginAsync_TitleSuffix);
        internal static string Main_Main_Load_ => nameof(Main_Main_Load_);
        internal static string Main_Main_Load_Configuring_proxy => nameof(Main_Main_Load_Configuring_proxy);
        internal static string Main_Main_Load_Failed_to_create_the_connection_point_on_port__ => nameof(Main_Main_Load_Failed_to_create_the_connection_point_on_port__);
        internal static string Main_Main_Load_Loading_custom_plugins => nameof(Main_Main_Load_Loading_custom_plugins);
        internal static string Main_Main_Load_Open_menu_to_enable_the_proxy_ => nameof(Main_Main_Load_Open_menu_to_enable_the_proxy_);
        internal static string Main_Main_Load_Preparing => nameof(Main_Main_Load_Preparing);
        internal static string Main_Main_Load_Proxy_port_is_not_set__The_connection_will_not_be_available__Go_to___File___to_enable_proxy_ => nameof(Main_Main_Load_Proxy_port_is_not_set__The_connection_will_not_be_available__Go_to___File___to_enable_proxy_);
        internal static string Main_Main_Load_Resuming => nameof(Main_Main_Load_Resuming);
        internal static string Main_Main_Load_Retrying_to_connect__ => nameof(Main_Main_Load_Retrying_to_connect__);
        internal static string Main_Main_Load_Started => nameof(Main_Main_Load_Started);
        internal static string Main_Main_Load_Starting => nameof(Main_Main_Load_Starting);
        internal static string Main_Main_Load__t_load_proxy___Event_system_failure___0_ => nameof(Main_Main_Load__t_load_proxy___Event_system_failure___0_);
    }

    /// <summary>
    /// Stand-in for the program's hidden string table: each id is handed back as its text.
    /// </summary>
    internal static class StringTable
    {
        /// <summary>
        /// Formats the id with int.ToString, so Get(42) returns "42"; nothing is looked up and any
        /// int is accepted.
        /// </summary>
        internal static string Get(int id) => id.ToString();

        /// <summary>
        /// Gives the same text as Get for every id.
        /// </summary>
        internal static string fcu(int id) => id.ToString();
    }

    /// <summary>
    /// Stand-in for the program's hidden number table: each id is handed back as the number.
    /// </summary>
    internal static class ConstantDecoder
    {
        /// <summary>
        /// Identity: Get(7) returns 7, and Get, fda and Int all agree for every id.
        /// </summary>
        internal static int Get(int id) => id;

        internal static int fda(int id) => id;

        internal static int Int(int id) => id;

        /// <summary>
        /// The int is widened to float, which is exact only up to 16777216; Float(16777217) returns
        /// 16777216.
        /// </summary>
        internal static float fdc(int id) => id;

        internal static float Float(int id) => id;
    }
}

namespace vBot
{
    /// <summary>
    /// Stand-in for the program's hidden name constants: each hands back its own name.
    /// </summary>
    internal static class Constants
    {
        /// <summary>
        /// Each of these returns its own identifier, e.g. "nzLastProfile".
        /// </summary>
        internal static string nzLastProfile => nameof(nzLastProfile);

        internal static string nzBotpcTab => nameof(nzBotpcTab);

        internal static string nzRBotpc => nameof(nzRBotpc);

        internal static string MajorHuntTab => nameof(MajorHuntTab);

        internal static class Abc
        {
            /// <summary>
            /// nameof gives just the last identifier, so this returns "Oswald", not "Abc.Oswald".
            /// </summary>
            internal static string Oswald => nameof(Oswald);
        }
    }
}
