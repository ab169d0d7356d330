/*
 * Supplies a Delphi-style runtime with exception types, a text-file driver and two web pages. Each
 * exception type is paired with a nested class-reference object. The static constructor of each
 * type forces its unit's class constructor to run. Each nested class reference builds its
 * singleton and then runs the outer type's static constructor, so touching either side initialises
 * the whole chain. The class references create new instances through CreateInstance, and the
 * runtime-error ones also point to a parent reference. The login page looks up a stored salted
 * hash by user name and signs the user in when the typed password hashes to the same string.
 */
namespace Borland.Delphi
{
    using System;
    using System.IO;
    using System.Reflection;
    using System.Resources;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Adds no members to ERuntimeError; each constructor passes its message and inner exception
    /// straight to the base.
    /// </summary>
    [TUnitName("Borland.Delphi.System")]
    public class EDiskFull : ERuntimeError
    {

        /// <summary>
        /// Runs the unit's class constructor before EDiskFull is first used, so unit-level setup
        /// comes first; the runtime skips the call if that constructor has already run.
        /// </summary>
        static EDiskFull()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(Borland.Delphi.Units.System).TypeHandle);
        }

        public EDiskFull()
        {
        }

        public EDiskFull(string message) : 
            base(message)
        {
        }

        public EDiskFull(string message, System.Exception innerException) : 
            base(message, innerException)
        {
        }

        [ComVisible(false), CLSCompliant(false)]
        public class EDiskFullClass : Borland.Delphi.ERuntimeError.RuntimeErrorClass
        {

            /// <summary>
            /// Shared class reference, assigned exactly once by the static constructor below.
            /// </summary>
            public static readonly EDiskFull.EDiskFullClass DiskFullInstance;

            public EDiskFullClass()
            {
                this.FInstanceTypeHandle = typeof(EDiskFull).TypeHandle;
                // Links this reference to ERuntimeError's, so the parent chain from EDiskFull's
                // reference leads to the runtime-error reference.
                base.FClassParent = ERuntimeError.RuntimeErrorClass.RuntimeErrorInstance;
            }


            static EDiskFullClass()
            {
                // The singleton is assigned before the outer type's static constructor is forced,
                // so code run from that constructor, or from the unit constructor it triggers, can
                // already read DiskFullInstance.
                DiskFullInstance = new EDiskFull.EDiskFullClass();
                System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(EDiskFull).TypeHandle);
            }

            /// <summary>
            /// Each overload builds an EDiskFull through the matching constructor and returns it as
            /// object; the caller casts or throws it.
            /// </summary>
            public override object CreateInstance()
            {
                return new EDiskFull();
            }

            public override object CreateInstance(string message)
            {
                return new EDiskFull(message);
            }

            public override object CreateInstance(string message, System.Exception innerException)
            {
                return new EDiskFull(message, innerException);
            }

        }
    }

    [TUnitName("Borland.Delphi.System")]
    public class EInvalidInput : ERuntimeError
    {

        static EInvalidInput()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(Borland.Delphi.Units.System).TypeHandle);
        }

        public EInvalidInput()
        {
        }

        public EInvalidInput(string message) : 
            base(message)
        {
        }

        public EInvalidInput(string message, System.Exception innerException) : 
            base(message, innerException)
        {
        }

        [CLSCompliant(false), ComVisible(false)]
        public class EInvalidInputClass : Borland.Delphi.ERuntimeError.RuntimeErrorClass
        {

            public static readonly EInvalidInput.EInvalidInputClass InvalidInputInstance;

            public EInvalidInputClass()
            {
                this.FInstanceTypeHandle = typeof(EInvalidInput).TypeHandle;
                // As for EDiskFull, the parent link ties this reference to ERuntimeError's.
                base.FClassParent = ERuntimeError.RuntimeErrorClass.RuntimeErrorInstance;
            }


            static EInvalidInputClass()
            {
                // Same order as DiskFullInstance: singleton first, then the outer static
                // constructor.
                InvalidInputInstance = new EInvalidInput.EInvalidInputClass();
                System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(EInvalidInput).TypeHandle);
            }

            public override object CreateInstance()
            {
                return new EInvalidInput();
            }

            public override object CreateInstance(string message)
            {
                return new EInvalidInput(message);
            }

            public override object CreateInstance(string message, System.Exception innerException)
            {
                return new EInvalidInput(message, innerException);
            }

        }
    }

    /// <summary>
    /// Unlike the two types above, it derives straight from System.Exception rather than
    /// ERuntimeError.
    /// </summary>
    [TUnitName("Borland.Delphi.System")]
    public class EClassDelegatorError : System.Exception
    {

        static EClassDelegatorError()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(Borland.Delphi.Units.System).TypeHandle);
        }

        public EClassDelegatorError()
        {
        }

        public EClassDelegatorError(string message) : 
            base(message)
        {
        }

        public EClassDelegatorError(string message, System.Exception innerException) : 
            base(message, innerException)
        {
        }

        [ComVisible(false), CLSCompliant(false)]
        public class EClassDelegatorErrorClass : Borland.Delphi.ClassReference
        {

            public static readonly EClassDelegatorError.EClassDelegatorErrorClass ClassDelegatorErrorInstance;

            public EClassDelegatorErrorClass()
            {
                // Only the instance type is set; no FClassParent is assigned, unlike the
                // runtime-error references.
                this.FInstanceTypeHandle = typeof(EClassDelegatorError).TypeHandle;
            }


            static EClassDelegatorErrorClass()
            {
                ClassDelegatorErrorInstance = new EClassDelegatorError.EClassDelegatorErrorClass();
                System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(EClassDelegatorError).TypeHandle);
            }

            /// <summary>
            /// These overloads are virtual here, so a subclass can replace how instances are built.
            /// </summary>
            public virtual object CreateInstance()
            {
                return new EClassDelegatorError();
            }

            public virtual object CreateInstance(string message)
            {
                return new EClassDelegatorError(message);
            }

            public virtual object CreateInstance(string message, System.Exception innerException)
            {
                return new EClassDelegatorError(message, innerException);
            }

        }
    }

    /// <summary>
    /// Opens and closes disk files for a Text record. Open attaches a reader or writer to
    /// t.Filename according to Mode, and Close releases both and resets the mode to 0xd7b0. The
    /// remaining methods forward to TObjectHelper.
    /// </summary>
    internal class TextFileDriver : ITextDeviceFactory
    {

        /// <summary>
        /// Returns 0 on every path that finishes; if a stream constructor throws, the exception
        /// escapes and t.Mode and the existing streams are left unchanged.
        /// </summary>
        public int Open(Text t, ushort Mode)
        {
            int result = 0;
            // Proceeds only when the current mode minus 0xd7b1 is at most 2: 0xd7b3 gives 2 and is
            // accepted, while 0xd7b4 gives 3 and returns 0 without opening anything.
            if (t.Mode - 0xd7b1 <= 2)
            {
                if (Mode == 0xd7b1)
                {
                    // Opens the reader with AnsiEncoding, but a byte-order mark at the start of
                    // the file overrides it.
                    t.Reader = new StreamReader(t.Filename, Borland.Delphi.Units.System.AnsiEncoding, true);
                    t.Writer = null;
                }
                else if ((Mode & 0xd7b2) == 0xd7b2)
                {
                    // Both 0xd7b2 and 0xd7b3 pass the mask test (0xd7b3 & 0xd7b2 is 0xd7b2); only
                    // 0xd7b3 appends, while 0xd7b2 creates or truncates the file.
                    t.Writer = new StreamWriter(t.Filename, Mode == 0xd7b3);
                    t.Reader = null;
                }
                // result is still 0 here, so the mode is stored even when neither branch ran, e.g.
                // 0xd7b0, whose mask with 0xd7b2 gives 0xd7b0.
                if (result == 0)
                {
                    t.Mode = Mode;
                }
            }
            return result;
        }

        /// <summary>
        /// The casts expect the StreamReader and StreamWriter that Open created; any other reader
        /// or writer type throws InvalidCastException.
        /// </summary>
        public int Close(Text t)
        {
            if (t.Reader != null)
            {
                ((StreamReader)t.Reader).BaseStream.Close();
            }
            if (t.Writer != null)
            {
                ((StreamWriter)t.Writer).BaseStream.Close();
            }
            // Cleared after closing, so a later Open or Close never touches the closed streams.
            t.Reader = null;
            t.Writer = null;
            t.Mode = 0xd7b0;
            return 0;
        }

        public TextFileDriver()
        {
        }

        /// <summary>
        /// The instance helpers forward this object to TObjectHelper, while the static ones take
        /// the class reference as Self instead.
        /// </summary>
        public void Free()
        {
            TObjectHelper.Free(this);
        }

        [return: TAliasType(typeof(ClassReference))]
        public ClassReference ClassType()
        {
            return TObjectHelper.ClassType(this);
        }

        [TMethodAttribute(4)]
        public static string ClassName(Borland.Delphi.TextFileDriver.TextFileDriverClass Self)
        {
            return TObjectHelper.ClassName(Self);
        }

        [TMethodAttribute(4)]
        public static bool ClassNameIs(Borland.Delphi.TextFileDriver.TextFileDriverClass Self, [In] string Name)
        {
            return TObjectHelper.ClassNameIs(Self, Name);
        }

        [TMethodAttribute(4)]
        [return: TAliasType(typeof(ClassReference))]
        public static ClassReference ClassParent(Borland.Delphi.TextFileDriver.TextFileDriverClass Self)
        {
            return TObjectHelper.ClassParent(Self);
        }

        [TMethodAttribute(4)]
        public static Type ClassInfo(Borland.Delphi.TextFileDriver.TextFileDriverClass Self)
        {
            return TObjectHelper.ClassInfo(Self);
        }

        [TMethodAttribute(4)]
        public static bool InheritsFrom(Borland.Delphi.TextFileDriver.TextFileDriverClass Self, ClassReference AClass)
        {
            return TObjectHelper.InheritsFrom(Self, AClass);
        }

        [TMethodAttribute(4)]
        public static MemberInfo MethodAddress(Borland.Delphi.TextFileDriver.TextFileDriverClass Self, [In] string AName)
        {
            return TObjectHelper.MethodAddress(Self, AName);
        }

        [TMethodAttribute(4)]
        public static string MethodName(Borland.Delphi.TextFileDriver.TextFileDriverClass Self, MemberInfo ACode)
        {
            return TObjectHelper.MethodName(Self, ACode);
        }

        public object FieldAddress([In] string AName)
        {
            return TObjectHelper.FieldAddress(this, AName);
        }

        public void Dispatch(ref object Message)
        {
            TObjectHelper.Dispatch(this, ref Message);
        }

        static TextFileDriver()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(Borland.Delphi.Units.System).TypeHandle);
        }

        /// <summary>
        /// Class reference for the driver; it has no parent link and only a parameterless
        /// CreateInstance.
        /// </summary>
        [CLSCompliant(false), ComVisible(false)]
        protected internal class TextFileDriverClass : Borland.Delphi.ClassReference
        {

            public static readonly TextFileDriver.TextFileDriverClass TextFileDriverClassInstance;

            public TextFileDriverClass()
            {
                this.FInstanceTypeHandle = typeof(TextFileDriver).TypeHandle;
            }


            static TextFileDriverClass()
            {
                TextFileDriverClassInstance = new TextFileDriver.TextFileDriverClass();
                System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(TextFileDriver).TypeHandle);
            }

            public virtual object CreateInstance()
            {
                return new TextFileDriver();
            }

        }
    }
}

namespace Default
{
    using Borland.Delphi;
    using Default.Units;
    using System;
    using System.ComponentModel;
    using System.Reflection;
    using System.Resources;
    using System.Runtime.InteropServices;
    using System.Web.UI;
    using System.Web.UI.WebControls;

    [TUnitName("Default")]
    public class TWebForm1 : System.Web.UI.Page
    {
        private void InitializeComponent()
        {
            base.Load += new System.EventHandler(Page_Load);
        }
        private void Page_Load(object sender, System.EventArgs e)
        {
            // Inserts User.Identity.Name as given between the heading tags, then writes the result
            // straight into the response.
            base.Response.Write("<h1>Привет, " + base.User.Identity.Name + "!</h1>");
        }
        /// <summary>
        /// InitializeComponent runs before base.OnInit, so Page_Load is subscribed before the Load
        /// event fires later in the page life cycle.
        /// </summary>
        protected override void OnInit(System.EventArgs e)
        {
            InitializeComponent();
            base.OnInit(e);
        }

        static TWebForm1()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Default.Units.Default).TypeHandle);
        }

        public TWebForm1()
        {
        }

        [ComVisible(false), CLSCompliant(false)]
        public class DefaultPageClass : Borland.Delphi.ClassReference
        {

            public static readonly TWebForm1.DefaultPageClass DefaultPageInstance;

            public DefaultPageClass()
            {
                this.FInstanceTypeHandle = typeof(TWebForm1).TypeHandle;
            }


            static DefaultPageClass()
            {
                // Singleton first, then the page's static constructor, matching the runtime's
                // class references.
                DefaultPageInstance = new TWebForm1.DefaultPageClass();
                System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(TWebForm1).TypeHandle);
            }

            public virtual object CreateInstance()
            {
                return new TWebForm1();
            }

        }
    }
}

namespace Login
{
    using Borland.Data.Provider;
    using Borland.Delphi;
    using Login.Units;
    using System;
    using System.ComponentModel;
    using System.Data;
    using System.Globalization;
    using System.Linq;
    using System.Reflection;
    using System.Resources;
    using System.Runtime.InteropServices;
    using System.Security.Cryptography;
    using System.Web;
    using System.Web.SessionState;
    using System.Web.Security;
    using System.Web.UI;
    using System.Web.UI.HtmlControls;
    using System.Web.UI.WebControls;

    [TUnitName("Login")]
    public class TWebForm1 : System.Web.UI.Page
    {
        /// <summary>
        /// Only the connection, dataset and command are created in InitializeComponent; Button1
        /// must already exist there because it is subscribed to, not created.
        /// </summary>
        protected BdpConnection BdpConnection1;
        protected DataSet DataSet1;
        protected TextBox tbUsername;
        protected TextBox tbPassword;
        protected Button Button1;
        protected BdpCommand BdpCommand1;
        protected Label Label1;
        protected Label Label2;
        protected Label Label3;
        protected Label Label4;

        /// <summary>
        /// Builds the connection, dataset and command, points the command at the connection and
        /// wires Button1 and Load; BeginInit and EndInit bracket the dataset's settings.
        /// </summary>
        private void InitializeComponent()
        {
            this.BdpConnection1 = new BdpConnection();
            this.DataSet1 = new DataSet();
            this.BdpCommand1 = new BdpCommand();
            ((ISupportInitialize)this.DataSet1).BeginInit();
            this.Button1.Click += new System.EventHandler(Button1_Click);
            this.BdpConnection1.ConnectionOptions = "waitonlocks=False;transaction isolation=ReadCommitted;commitretain=False;sqldialect=3;servercharset=;rolename=myrole";
            this.BdpConnection1.ConnectionString = "assembly=Borland.Data.Interbase, Version=2.0.0.0, Culture=neutral, PublicKeyToken=91d62ebb5b0d1b1b;vendorclient=gds32.dll;database=localhost:C:\\BiblData\\IB_BIBL.gdb;provider=Interbase;username=sysdba;password=YOUR_DB_PASSWORD";
            this.DataSet1.DataSetName = "NewDataSet";
            this.DataSet1.Locale = new System.Globalization.CultureInfo("ru-RU");
            this.BdpCommand1.CommandOptions = null;
            this.BdpCommand1.CommandText = null;
            this.BdpCommand1.CommandType = CommandType.Text;
            this.BdpCommand1.Connection = this.BdpConnection1;
            this.BdpCommand1.ParameterCount = 0;
            this.BdpCommand1.SchemaName = null;
            this.BdpCommand1.Transaction = null;
            this.BdpCommand1.UpdatedRowSource = UpdateRowSource.None;
            base.Load += new System.EventHandler(Page_Load);
            ((ISupportInitialize)this.DataSet1).EndInit();
        }
        /// <summary>
        /// Reads the stored value for the typed user name and rehashes the typed password with the
        /// salt held in that value. It redirects only when both strings match; any other outcome
        /// leaves the page as it is.
        /// </summary>
        private void Button1_Click(object sender, System.EventArgs e)
        {
            // Ensures the Open below starts from a closed connection.
            this.BdpConnection1.Close();
            // The user name is bound as a positional ? parameter instead of being joined into the
            // SQL text.
            this.BdpCommand1.CommandText = "select passwrd from users where user_name= ?";
            IDbCommand command = this.BdpCommand1;
            // The same command object serves every click, so without this the previous click's
            // parameter would remain alongside the new one.
            command.Parameters.Clear();
            IDbDataParameter userName = command.CreateParameter();
            userName.ParameterName = "user_name";
            userName.DbType = DbType.String;
            userName.Value = this.tbUsername.Text;
            command.Parameters.Add(userName);
            this.BdpConnection1.Open();
            string storedPassword;
            try
            {
                // Gives null when no row matches or the column is not a string; the check below
                // treats either as a failed login.
                storedPassword = this.BdpCommand1.ExecuteScalar() as string;
            }
            finally
            {
                // Runs in finally, so the connection is released even if the query throws.
                this.BdpConnection1.Close();
            }
            // A 60-character stored value decodes to 44 bytes, and its first 16 become the salt.
            // The typed password must then yield the same 28 hash bytes for CompareStr to return
            // 0. A value that is not valid Base64 makes FromBase64String throw.
            if (storedPassword != null && Borland.Delphi.Units.System.CompareStr(storedPassword, HashPassword(this.tbPassword.Text, Convert.FromBase64String(storedPassword))) == 0)
            {
                // Issues a non-persistent authentication cookie for the typed name and sends the
                // browser to the return URL or the default page.
                FormsAuthentication.RedirectFromLoginPage(this.tbUsername.Text, false);
            }
        }
        // passwrd holds Base64 of a 16-byte salt and the first 28 bytes of the password's
        // PBKDF2-HMAC-SHA256 with that salt, 100000 rounds: 60 characters.
        public static string HashPassword(string password, byte[] salt)
        {
            // Trimming lets callers pass a whole decoded stored value; input shorter than 16 bytes
            // keeps all its bytes and gives a shorter result.
            salt = salt.Take(16).ToArray();
            // Prefixing the salt lets Button1_Click recover it from the stored string.
            return Convert.ToBase64String(salt.Concat(new Rfc2898DeriveBytes(password, salt, 100000, HashAlgorithmName.SHA256).GetBytes(28)).ToArray());
        }
        private void Page_Load(object sender, System.EventArgs e)
        {
        }
        protected override void OnInit(System.EventArgs e)
        {
            InitializeComponent();
            base.OnInit(e);
        }

        /// <summary>
        /// Forces the Login unit's class constructor before the page type is used.
        /// </summary>
        static TWebForm1()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Login.Units.Login).TypeHandle);
        }

        public TWebForm1()
        {
        }

        [ComVisible(false), CLSCompliant(false)]
        public class LoginPageClass : Borland.Delphi.ClassReference
        {

            public static readonly TWebForm1.LoginPageClass LoginPageInstance;

            public LoginPageClass()
            {
                this.FInstanceTypeHandle = typeof(TWebForm1).TypeHandle;
            }


            static LoginPageClass()
            {
                // Singleton first, then the page's static constructor, the same order as the other
                // class references.
                LoginPageInstance = new TWebForm1.LoginPageClass();
                System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(TWebForm1).TypeHandle);
            }

            public virtual object CreateInstance()
            {
                return new TWebForm1();
            }

        }
    }
}
