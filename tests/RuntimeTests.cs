/*
 * Checks the runtime's class references, its text file driver and its TObject members without a
 * database. A disk-full error reference builds its exception and has ERuntimeError's reference as
 * its parent. The driver writes, appends and reads back a temporary file across open modes. The
 * driver's class reference answers the TObject queries by reflection.
 */
using System;
using System.IO;
using Borland.Delphi;
using Xunit;

public class RuntimeTests
{
    [Fact]
    public void RuntimeErrorClassReferencesMakeTheirErrors()
    {
        Exception inner = new Exception("inner");
        EDiskFull.EDiskFullClass diskFull = EDiskFull.EDiskFullClass.DiskFullInstance;
        EDiskFull error = Assert.IsType<EDiskFull>(diskFull.CreateInstance("disk full", inner));
        Assert.Equal("disk full", error.Message);
        Assert.Same(inner, error.InnerException);
        // Inheritance runs only one way: the disk-full reference has the runtime-error reference
        // as parent and inherits from it, but not the reverse.
        Assert.Same(ERuntimeError.RuntimeErrorClass.RuntimeErrorInstance, TObjectHelper.ClassParent(diskFull));
        Assert.True(TObjectHelper.InheritsFrom(diskFull, ERuntimeError.RuntimeErrorClass.RuntimeErrorInstance));
        Assert.False(TObjectHelper.InheritsFrom(ERuntimeError.RuntimeErrorClass.RuntimeErrorInstance, diskFull));
    }

    [Fact]
    public void TextFileDriverWritesAppendsReadsAndCloses()
    {
        TextFileDriver driver = new TextFileDriver();
        Text t = new Text { Filename = Path.GetTempFileName(), Mode = 0xd7b0 };
        foreach (ushort mode in new ushort[] { 0xd7b2, 0xd7b3 })
        {
            Assert.Equal(0, driver.Open(t, mode));
            Assert.Equal(mode, t.Mode);
            t.Writer.Write("line " + mode + ";");
            t.Writer.Flush();
            driver.Close(t);
        }
        // Mode 0xd7b1 opens the file for reading through t.Reader.
        driver.Open(t, 0xd7b1);
        Assert.Equal("line 55218;line 55219;", t.Reader.ReadToEnd());
        driver.Close(t);
        // Close puts Mode back to 0xd7b0 and drops both the reader and the writer.
        Assert.Equal(0xd7b0, t.Mode);
        Assert.Null(t.Reader);
        Assert.Null(t.Writer);
        File.Delete(t.Filename);
    }

    [Fact]
    public void TextFileDriverAnswersAsTObject()
    {
        TextFileDriver driver = new TextFileDriver();
        TextFileDriver.TextFileDriverClass reference = TextFileDriver.TextFileDriverClass.TextFileDriverClassInstance;
        Assert.Same(reference, driver.ClassType());
        Assert.Equal("TextFileDriver", TextFileDriver.ClassName(reference));
        Assert.True(TextFileDriver.ClassNameIs(reference, "textfiledriver"));
        Assert.False(TextFileDriver.ClassNameIs(reference, "Text"));
        // TextFileDriver's reference has no parent reference set, so ClassParent gives null.
        Assert.Null(TextFileDriver.ClassParent(reference));
        Assert.Equal(typeof(TextFileDriver), TextFileDriver.ClassInfo(reference));
        Assert.True(TextFileDriver.InheritsFrom(reference, reference));
        Assert.False(TextFileDriver.InheritsFrom(reference, EDiskFull.EDiskFullClass.DiskFullInstance));
        // MethodAddress ignores case, so "open" finds Open, and MethodName accepts it because
        // Open's declaring type is assignable from TextFileDriver.
        Assert.Equal("Open", TextFileDriver.MethodName(reference, TextFileDriver.MethodAddress(reference, "open")));
        Assert.Null(TextFileDriver.MethodAddress(reference, "Missing"));
        // A method whose declaring type TextFileDriver is not assignable to gets an empty name
        // rather than its own name.
        Assert.Equal("", TextFileDriver.MethodName(reference, typeof(EDiskFull).GetMethod("ToString")));
        Assert.Null(driver.FieldAddress("Missing"));
        // Dispatch and Free are only checked to run without throwing.
        object message = 1;
        driver.Dispatch(ref message);
        driver.Free();
    }
}
