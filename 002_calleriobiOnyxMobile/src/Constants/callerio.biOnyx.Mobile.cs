/*
 * Gathers compile-time constants for the mobile app: icon keys and an inline logo image, a popup
 * name with its parameter key, resource dictionary keys for colors and styles, numeric timing and
 * version limits, and layout sizes. Every member is a C# const, so its value is baked into each
 * assembly that references it at compile time. After a change, those assemblies must be rebuilt to
 * see the new value. The classes hold no state and need no call order.
 */
namespace callerio.biOnyx.Mobile.Constants
{
    /// <summary>
    /// Mixes a complete image payload with plain string keys for icons.
    /// </summary>
    public static class IconConstants
    {
        /// <summary>
        /// Holds a complete data URI (scheme, PNG MIME type, then the base64 payload), so it can be
        /// used wherever a URI string is accepted without reading a file. Changing any character of
        /// the payload corrupts the image.
        /// </summary>
        public const string CallerioLogoBase64String = "data:image/png;base64,iVBORw0KGgoAAAANSUhEUgAAAH4AAAB+CAYAAADiI6WIAAAAAXNSR0IArs4c6QAAAERlWElmTU0AKgAAAAgAAYdpAAQAAAABAAAAGgAAAAAAA6ABAAMAAAABAAEAAKACAAQAAAABAAAAfqADAAQAAAABAAAAfgAAAAAglhdGAAAVCklEQVR4Ae1dC3gc1XU+d7WSrAeyLb9f2NhgjG3ANg44hhhkU0hCgguUhABtICRNQto0PJoPCMSGhEJoQmmTljaPJiTYEGiT8EhLApJMeBhTMC+Dn9jyS5Zl44dsS5Yl7el/7npXs6PVanbmzs7IzPm+3Zm5c++5555/7p37OHOuIh+J+fIieunpMdTZMYaYx1CCBpPiMlJUhmzjPmbdP1gnIGaM2vHfRqzaoJdmisW2kyrdpuYd3OVnIZRp5lxbOomo4xIino+CfIyZKk3n8WHgB2DwAKg6IvUcVVU9oWbv3W+y3EaA55fHltHhHX9JlPg8gJ5rUsCIF6BXdBj/T6I1+Kk6r/NZEzrxBDzXD6sk/uB6NOM3MtEIEwJFPHJrAA/B63gA7qZzO3+nlILa3ZFr4Lm26HOkEj9ADR/lLusolRcN4AF4ieLF16t5R952wyeWbyJ+pWIE16nnmBJLI9Dz1Z65+ND92dTRsZLrY/foTnSerPOq8fx88Uzq6nwCmY7LM58ouo8aQO1/hqoGXZFPB9Ax8GjaL0fn7Rd4qZT7WIaItUsNAPw1VFRysTq3fb0TFn029cysuDa2GO/zX0egO1FpMHHQCk+hriMruD5+vhMJ+qzxXBe7H+Df4IRZFCd4DaDmd1Ks6JN9DftyAs91RV9gTvws+OJEEuSjAYC/F83+Wbma/V6B57r42cRddWjeS/LJNIobDg0A/LXo8J3VW4cv6zueXyw7HqD/JgI9HCC6kQLv/JOpZd+jvQ31etR4fu2MYmpZ+SoSzsgrwwnfzh0dj2CvtO1fMb2/u9fb0Q33GlAxda+qSdxq59ADDfTgb2Hie+wR+7pW87v6itLrfV5xKtGh93q9H91wrwEA3EXFxbPsM3wZTb1u4onvcJ9NiFMefzPJw5n60eQfhVhYc6LhdV2EZfEHZVhu5ZoBPLW333nMjtWLKqzlhjps15l3j6krvLbn0vPxP7cWKg081w4YDyOJq603o/NjSAOJxLespUkDT3TkZjwZkVWMVTvH0DmwPYNr4xekiqSB5vUnltLW968mtPOhpoppRMfNJiodDbuEYpuo6Fy2NxLtrSc63GC75+CyCIZCyjZl0bmnZ0K3Moy7EcZmx3XzE1kbf9J9bT0rnwzrhs9ZQ4h2P0V0YGVmWL5XKnEdkvxRkiVr+LZNn8YTMShfPgWLH68mmraE1JALHGXJTY8SrfkS1pRaHcWnoZ8mmv5fpGLdDR4fwfDy1dPQEO5M8vAqw+DzSA29KC0P9I2HdBms7bKsqUxYRGrkFem4csK7n864dnfBF/NrgwfKpE6yqeeE7fFyx9a3VKc+7hh0kUErbdrDzsSpxsM0/TEb6M1EK8/rBl04eZVhc+YIWU9rjPlKTxmLhxINvywjnPegFTvwekaYmws8bAPoQIvu5MWZF8eo/s4aN4wKkqbqTFKoLVbipkd6NntlE4mgSJgj6ahq2ELiiumYH1hlTZp5PuhcAPpbgF6SDuf2JqI35hO1rk2HkU0GTnQSbf1nPBiIa6X4QKJxXycVr9KhGTLsX068908oy7zuFKOuIdqIPlcCJnUpGn0d5LG9xrZ8L3XX+zHB54PJQ3F64e4ZeBIGe+foE4eqORmMuW0T0bqvI0zaShuVTyGqtjzDVR/pHfjK04lOe4pU0YA0E5b37kqkb9uQDtMnNhlo/4tEthqcTlA6hmj0telLssqw+R+ILMCr4kHEwz9L1PTQ0fgKab/cnRZnfOAtoj3PZoR5u2AUUN7xHV1ne2Pkc2qpRRZSZScQzdtlCclxKp3AXkgdB+AtxIe3oaZDJ20bLaFHT+0ySAs0D30AJ2SVAQByy0pSVbO6U479ajfwQz5Bqmx89z0522ywtoMdqssY/kPl8Bhs31FNwkxZarZjcYscx6Sdj2YHXXMwKIOtpVDSIlTOTMo5Bg+Bhbitgaj5cUuIodN4+9g4noGTDbHzh02iPYMvt6IZlqGNE9r7XK+xYGeA/oBlGgNTunoYuP3BnmlMyrDrt8SH1pGqmNydj9T6hruJUOMzaMsPcJnICDJzkRgD4MnWtphhbYzLkR2ZrGR4tQEgeSXUJC6qwhArqWzpE7Kev0ft3v7vmdyNygD+m+8lmvqf3XmMuBL4dqQ7pnJDDyd3WOJ0x/Z+pmhYHI2+ZVbBO0/jHFpey2CpBsE+ZNafiFr+L7M3rGsvmnY5KjniJ+/H9u0Z6dMXUotXX0Z82tOkqtGLByXBxxKxkBV80zLsXEI88U5SA8bprFRRGdHYr+jz9N+2H2aWL33DwAlzudT4cAPfuoZ4Ty3AWZAusYBP8stBvKcOoNtaC3t8Af9tDPtmPEOaJ+5nBd+0DIzh4JbvE03GkDALcRcmnsRGwS/CR6sxNDzhN5dedQXxLmfvdXl3c+PPiN6ReQoH70eZ3XvrIvS20YIcJT0VMBmKtw6tRAaHs2dpGfBQ9SpD40+TzXkqU+tRpnI791pDzJ4rKpEaH36SOXMAyaVjiarOwlz9KCyrYpJEmnMMS7RyE23JZl1qegdm3uy0+/eZI/99L3XH6DpA9ObHicd+DewsKolXdscRGaR18CJDN7dkM771AaJJ37WGkp4c2nJ/RpjxC+nXJmrdf3hnFSiywLFqw+E5ZhbVWZigsRDv+BX6HtdYQsyfKlJ3WB5v8xlEHHvRwPDLiU55CA1WaUYEWMng3X9fRphfF5aBrF9ZRHx7aAAzgXbQdZyNtxfM9jCq8T1QKUBA16F0Jpw4ArBXoxf/L0Q7fpEO9/skAt5vDWfjv/MRYvyCpKipD1L7AeYdAR+g8oPMOgI+SO0HmHcEfIDKDzLrCPggtR9g3hHwASo/yKz773AuPjg5Z18yEl/wH/1ttc1xDzyHSOzgZQ2/A7/WdTh+EKS+nect1rZiX18yIvk7uIq0rZ9zDjlj9g/gY1hAFBOlgTC8lEUaGD+qUijERmwHHku56oRvZ8RiWao98CbW85fDkud/iA6+kXE/sIvjzkha4AycC1Os01E+PMwW4k13fViAx1toyIVEIz9PNPTi7FOcFsU4PVWysic/sbyZeBdxO1oCmENR44/xEGQumDjl6Tqe2NqN+WuiYZfgI55hrtm4SRi+Gl88nEjs30ZenbVWuylkrjS65RDrF/xYLG22/hNpw8tciTzdwzLyiCtgf38DrG1RywOi8HTuYqWw/ruV6KPrSY2/qSCg23WuqmaTwqdadCZeBUMust/2fj3kU5q3wlc+QYIuBQlHjZdlylHXpm3QvGvYGwdVeSrR6U/C4gZ9gDVfRuew0RvDktFEU36cNuz0xsxM6lDUeOmApQwPzRTLDBc19JNEc97Fa+ev3DOUPgp4pKx53TMymzIUwJstkllu8h2cmvpzopMfzDTL6isbMeFCGgUz6tS3dH0lKeT9CHiH2lbS+57xHFHxkL5TSBzE1Wn6jh1IjAj4PNSuBn+MaOYygJ9j6CX3Ztbjq1jEDTFFwOcJjqqcSjSrHuBj2GknDXodqUrMFoacIuBdAKQqTkGtfjbTc5bMLiJMPxgueBY6SQS8S42ryunaUjadfCqsZmUY2E8oHOP4fqIsu5hq+CXEE+5AMJMafqn9dqivjwng+Ugz5tnf6alo+QbNbzphsd85YJMvZGG4LKH4kiZfzXHnoeTCSjOcGcg3b7kcIMu7t/xkLM/iNwgeL+BYSBVjSTfExB34bq75v4n2oRN5aG3SH49TD14OyiVf0vQr4LX/m42LADqUYnUY5KCw6SgysVL9Z1gV+2qG+7H0/QBPGN/3kThmEJ838kWtTyTA94umnjv2w2PEd/HRwQ+hkA5v6hCFfvC/+seD5xOddH/gnTKW19T6G5LOGb2VznHq0Pfq9VLpCvSgxcjCK+h2tezFl7WvziR+//bke9R+3+dreXfz+9/SMmiPnD7nZ2UfauC5CUukK+d5Xx2zlrjHObQvDoneQQ/dcAeqR1aWAJ0X8tRuUTI/4LbE8u80tMDzVnxL9h5WxWyOh3xTxe4niV6HmxXpWPlMOg/kRZJnQBRK4LX3i/U3Fl4lB98mWvUZNPsJ3/LWvFd9FsNP5BUghQ54PvAG0btXQiVogoMgee/7+dCtvwmduNogSpaRZ6iA5642uBuB7xqDY9aM0jq9wOiBdzzsNLbjeLrPIp9Dh4BCBbz2BNW+LQRqgQgb/h5DaUwUGSLdmVsPI9KQUGiA12bOm+8LiVoghjhQstvpe5FOvFRmc8rkhaeHtKEBnjbdGXwTb1ckfNFpD5P28DyvNQ/xaxciCgXwnOjC3DTm3cNGXQfhWfqX3qUSHsIrRBQK4Gnf83Doh2nZMJJTh8m5ZHfoGDEXC9P3wgF8gBMZfSp0/0uY1HH/UOq0srFByCgcwO+B9WpYifEayuH+vE+xJa3wCBmFA/j2rSFTi02ctvdtAXlcZtvxIo/kfkUNHHg9aROyjk8PZae2IOtxw0GAl7QO2LuNEjjwPXZyclsSP9N5Ac++U5WfcubB2xjwrhc2CrAaloc+skfNZdqVPUV3aEg9cBgDnixuOrtL7eDMtsOTgxSFjyLbj7qlkO5abRB4lxMUxdVuVVq4dOJvxy3J1qQhJHPAdx5wVTxt8RpS5aQLJLtYuiUvad3m6SCdOeAPb3KQXS9RsIVnqMmLfF7S+qgUc8Dbt+XMR+hB5+QTu7BxxRxbPG65JUlr3e7ELR/D6cwB37revWiyv2pYqfpCT44NlOwZX/3x0JXOHPAtr7ounCqfCB92H3Wd3teEI6/yzn6kmJKFi8wBj/3N9Syc2/LB/VfoSHacGnapd7GER+k473wMcjAHvHyhsv9l96INu0x7dHTPwIeUE27ruZe7i2z0fvAT4MotRGQOeCmUh+VVvcnfiSEyvRI/sqO+YA4q4SUfb4aEzAK/89eebNJV9fnwMPm3watGeuFTlxip7anC6Fo/9eHQ9PDNAt+xC196Yv3ZC036Hna79TB88pJ3Ku3E78Dz5KzUlbGj5gneYSCzwEuJtv3IU7n0fmwz4FGyYqonPq4To0lW47/pOnlfCTVvk6+QvjLs5b554D/AHq4H3+0lO2fBSubvZzyLmm++1uWUQHrfU/4jZxQjNyUPE6MFD8KYB16E2XyvB5GSSbW/9lkvJD09e+bmgMHYvyOa/hh22/VHJVYJdB7IiyTPgMifUsqGei0rPRdJFQ1IepNGR4tkxwY/SPhOW0pqMhwk6KGFH5n05Cl5SZ407ZHcDhN7JjUS4g/w8sHjuq8ZczagRsK/+5w18GOPd68Tl6JOVBMbgBr3N+C7mtSI4KaM1YjPaBm0LCJTgciYD5ys8oqr7tHXZb3lNlDvxdr8eNJXzP7l+bOR8fkITMPCN60qGZ5/eh9T8BGMirbj/b8TLZzsn+MTaedHXKvaUT9LfMlDrE8+spJU+Ym+sNcOBg7glYLpYpKjPBBWEhejsgZQeRp+pyb3eik/yRojtOcsi16yVYr4x5Fv6eUhl+GyAVIxdYsC8LsB/BAD/LKzqJxBNPsVo5Mh2TOC+XpdUeatExb12IwoM4L3K27bopmosuO9M8vBQW9GJN8XGiDF6hsxUuTOdMapAAexzce6EMzGOZU3j3hJPzYL4T9nYUH95+QhYvaoMdUmnbum7HcNhjb+hLgBM3LHEGlvk+KjR5ph+eFch/WHMsZoL4BXawsi68bbiJuWFiSrgmSyaXHSu2YqM9nCzFBTnGLp21Gp7VLjCwO8lGL1NQAfPdZ+TrzlAThczDLn3oB97ORe2KkzDuA5hi5xgUg+HpQmUYYs/ZS44R64Sbmpd+lxT8fpPUagdxS841JsDoAfOPxFTCJ1FFSatdcTb7jF0xJuQeVFZuK8gddhinXj7X1njTgSVzt86Dt2YWMoekHVLOuMqdmNrch5RWFzR25b/pHojfPhaqS54Fnnm6GW8c0F+a08yiol0oSvfAr+3IjkHQ9Sv0keC/wvnjBWnE4MA46wEjej0wZ/t7TvhfxFlDTiK1d4hIVUsRYmCXx52VK0/cF8vS+eoODQkN/8BHGrh+/QDSuWD28nfvsyeLr8C/jS9TDilbTgIbyEZ5AEjJermvYNIoMGXs05tBMTOc8EKRTt+SPRK1OI30PPv1XLFog43N6E9/M3IAumdnf/zpwMwgs8hbfkEQjF1EOpfI829bhURSHwx5XAdNKvoKBTUEMuJd6F/V0TnSlZfT3yvpeJV1+HOjEx6RffD+fJwlN87i+fhLy+SJJnoQi1vZlKR/8ylR+sCpOkajqXcZ16GbNPc1NhwR3xAOx+IvnDejljf3W9qwQ2FjC1rQgnMJARc/A9f4BK0MVpw6JIoUh219jxc/1jWS0Ua5zqC7CgNNe/NY2Yul/N3QafsUlKA68vuegOvOprUzdDcRSnBJjy1T+8j7hienKlTY5il1c6KmnIkG2JFfMG2rmgjBzEq4WAK6tdh/BrwfRF0D5zRcGy/CoWS/LD/jkse8pXyEoifvJQyMaGUjYPDpQwXG+i4up/Q01KQ4oWIJO4LvYoMwdnmZApTnRlQAMw9bpKze9aamXV/Y5PhZYMuBFPQ0vqMjr2bw2gttfZQZcS9QBendPaiBfNlQAfL9qI+rMGAPo2WMFcla0MPYCXSHhCfg/Lw1uzJYjC+ocGUHFbKR5fqGoOZR07ZgVeiqbmJ+6DJSjGVhH1Sw2o2LVqXgfs0bJTr8Dr6OMmfgnNReHn8bPLGoU61AAq7HfQaj+WK3pO4NVJG9qptOLiCPxcKgzXPVjQPkA1XYv6kion8JJYnX2wmcZNOjdq9vtSZbD38U4/omKxL6oFiRuAFexncxPiOyeM8b+JRfR7wLXPB8Y51yimVw2gRd6FKfdLMfv6olNeeQEvTLm+6FOUSCwB+FVOM4ni+acBgP4WcelCteDw5nxyybvmqpqup6m07BQ0J+FdRM9HA/00LmpsKzC4jUZMPTNf0KXIedd4q564Lr4Ac/t3hWNhxyrZsXuOGo7lSrWEuGSRG8BTmvEEfIoJL4vXUKLrZnwreSFeAUWp8OhoTgMAaj8m1R7GB3/fVzWHG7xyNgJ8SgiurxhJ3HYlegJYZ6Qz0RIUp+5Fx/w1gNq9D5WpHn3pRyg27ilV04D1XDNkFHirSLx1bBltbJpJnTyVYjweM/8TcByCYwVeMOWIm7kkbE384TpvB7itGCcdIlaNODZQl2ogLnqLFty2RqnFvqyZ/D/0EmcbTOxGKAAAAABJRU5ErkJggg==";
        /// <summary>
        /// This value and ExitIcon are identical to their member names and act only as lookup keys,
        /// so whatever resolves them must use exactly this text.
        /// </summary>
        public const string BackArrowIcon = "BackArrowIcon";
        public const string ExitIcon = "ExitIcon";
    }
}
namespace callerio.biOnyx.Mobile.Constants
{
    /// <summary>
    /// Names a navigable popup and, in the nested class, the keys of the parameters passed to it.
    /// </summary>
    public static class PopupNavigationConstants
    {
        /// <summary>
        /// Unlike the member name, the value carries a "Popup" suffix, and navigation by this
        /// constant matches the value. Any registration must therefore use "BackupNeededPopup"
        /// exactly.
        /// </summary>
        public const string BackupNeeded = "BackupNeededPopup";

        /// <summary>
        /// Nesting scopes the parameter keys under the popup constants, so callers write
        /// PopupNavigationConstants.Parameters.DeviceId.
        /// </summary>
        public static class Parameters
        {
            /// <summary>
            /// Key under which a device identifier travels in the navigation parameters. The sender
            /// and the receiver must both use this same string.
            /// </summary>
            public const string DeviceId = "DeviceId";
        }
    }
}
namespace callerio.biOnyx.Mobile.Constants
{
    /// <summary>
    /// Keys for colors looked up in resource dictionaries. Each value equals its member name, so
    /// renaming a resource entry means changing the matching value here too.
    /// </summary>
    public static class ResourceColorNames
    {
        public const string AccentVeryLightColor = "AccentVeryLightColor";
        public const string AccentColor = "AccentColor";
        public const string BackgroundColor = "BackgroundColor";
        /// <summary>
        /// The four StatusBar keys (Default, Error, Light, Lm) name separate resource entries, and
        /// each must exist where it is looked up.
        /// </summary>
        public const string StatusBarDefaultColor = "StatusBarDefaultColor";
        public const string StatusBarErrorColor = "StatusBarErrorColor";
        public const string StatusBarLightColor = "StatusBarLightColor";
        public const string StatusBarLmColor = "StatusBarLmColor";
    }
}
namespace callerio.biOnyx.Mobile.Constants
{
    /// <summary>
    /// Keys for button styles in resource dictionaries, following the same name-equals-value
    /// pattern as the color keys.
    /// </summary>
    public static class ResourceStyleNames
    {
        public const string PrimaryButtonStyle = "PrimaryButtonStyle";
        public const string SecondaryButtonStyle = "SecondaryButtonStyle";
    }
}
namespace callerio.biOnyx.Mobile.Constants
{
    /// <summary>
    /// Numeric limits shared across the app; no units are stated for the durations.
    /// </summary>
    public static class SystemParams
    {
        /// <summary>
        /// BusyDelay (1000) is twice MinDuration and a third of DefaultDuration, so all three
        /// values are on one scale.
        /// </summary>
        public const int BusyDelay = 1000;
        public const int DefaultDuration = 3000;
        /// <summary>
        /// Lower than DefaultDuration (500 versus 3000); keep that ordering if either value
        /// changes.
        /// </summary>
        public const int MinDuration = 500;
        /// <summary>
        /// Upper bound of 5 on the number of central templates.
        /// </summary>
        public const int MaxNumCentralTemplates = 5;
        /// <summary>
        /// Together with MinFwAppApiVersion this sets a version span from 1 to 11. Keep Min at or
        /// below Max.
        /// </summary>
        public const int MaxFwAppApiVersion = 11;
        public const int MinFwAppApiVersion = 1;
    }
}
namespace callerio.biOnyx.Mobile.Constants
{
    /// <summary>
    /// Layout sizes as doubles, suffixed with d so each literal is typed double.
    /// </summary>
    public static class UIConstants
    {
        public const double DefaultItemSpacing = 12d;
        public const double DefaultCardHeight = 72d;
        /// <summary>
        /// A button height of 50, set apart from the 72 card height and the 12 item spacing.
        /// </summary>
        public const double DefaultButtonHeight = 50d;

        /// <summary>
        /// The notification card is taller than the function and finger cards (160 versus 135).
        /// </summary>
        public const double NotificationCardHeight = 160d;
        public const double FunctionCardHeight = 135d;

        /// <summary>
        /// Exceeds FunctionCardHeight by 16 (151 − 135), so the cell holds the card plus that extra
        /// space.
        /// </summary>
        public const double FunctionCardCellHeight = 151d;

        /// <summary>
        /// Same values as the function card pair (135 and 151), but declared separately, so the two
        /// can be changed independently.
        /// </summary>
        public const double FingerCardHeight = 135d;

        public const double FingerCardCellHeight = 151d;

        /// <summary>
        /// Half opacity on the 0 to 1 scale, applied as the deactivated value.
        /// </summary>
        public const double OpacityDeactivated = 0.5d;
    }
}
