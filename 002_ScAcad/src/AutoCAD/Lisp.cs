/*
 * Wraps native exports of acad.exe and the Visual LISP COM application, so managed code can
 * evaluate LISP expressions, read and write LISP symbols, post or start commands, and classify
 * command names. VLispExecute lazily attaches to the COM application through Init, caches it in
 * _VLisp for later calls, and keeps it until VLispClose releases it. The symbol and command
 * helpers call the native entry points directly and return their status codes unchanged.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;
using braraVia.Common;
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security;

namespace braraVia.AutoCAD
{
  public static class Lisp
  {
    /// <summary>
    /// Shared COM handle; stays null until Init succeeds and becomes null again after VLispClose.
    /// </summary>
    private static object _VLisp = null;

    [DllImport("acad.exe", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode, EntryPoint = "acedGetSym")]
    [SuppressUnmanagedCodeSecurity]
    private static extern int acedGetSym(string args, out IntPtr result);

    [SuppressUnmanagedCodeSecurity]
    [DllImport("acad.exe", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode, EntryPoint = "acedPutSym")]
    private static extern int acedPutSym(string args, IntPtr result);

    [SuppressUnmanagedCodeSecurity]
    [DllImport("acad.exe", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode, EntryPoint = "acedInvoke")]
    private static extern int acedInvoke(IntPtr args, IntPtr result);

    [SuppressUnmanagedCodeSecurity]
    [DllImport("acad.exe", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode, EntryPoint = "acedCmd")]
    private static extern int acedCmd(IntPtr resBuf);

    /// <summary>
    /// These entry points are C++ decorated export names, so they must match the exact exported
    /// signature.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    [DllImport("acad.exe", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode, EntryPoint = "?acedInitDialog@@YAHH@Z")]
    private static extern bool acedInitDialog(bool useDialog);

    [SuppressUnmanagedCodeSecurity]
    [DllImport("acad.exe", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode, EntryPoint = "ads_queueexpr")]
    private static extern int ads_queueexpr(string strExpr);

    /// <summary>
    /// The x86 and x64 exports differ only in the pointer part of the decorated name; PostCmd picks
    /// one at run time.
    /// </summary>
    [DllImport("acad.exe", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode, EntryPoint = "?acedPostCommand@@YAHPB_W@Z")]
    [SuppressUnmanagedCodeSecurity]
    private static extern int acedPostCommandx86(string strExpr);

    [SuppressUnmanagedCodeSecurity]
    [DllImport("acad.exe", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode, EntryPoint = "?acedPostCommand@@YAHPEB_W@Z")]
    private static extern int acedPostCommandx64(string strExpr);

    /// <summary>
    /// Attaches to a running Visual LISP instance first and creates one only if that fails; both
    /// failures are swallowed, leaving _VLisp null, which VLispExecute checks.
    /// </summary>
    private static void Init()
    {
      if (_VLisp != null)
        return;
      Type typeFromProgId = Type.GetTypeFromProgID("VL.Application.16");
      try
      {
        _VLisp = Marshal.GetActiveObject("VL.Application.16");
      }
      catch
      {
      }
      if (_VLisp != null)
        return;
      try
      {
        _VLisp = Activator.CreateInstance(typeFromProgId, false);
      }
      catch
      {
      }
    }

    private static void Close()
    {
      Close(_VLisp);
      _VLisp = null;
    }

    /// <summary>
    /// Only real COM objects are released; plain values that Funcall may return, such as strings or
    /// numbers, are skipped.
    /// </summary>
    private static void Close(object oComObj)
    {
      if (oComObj == null || !Marshal.IsComObject(oComObj))
        return;
      Marshal.ReleaseComObject(oComObj);
      oComObj = null;
    }

    /// <summary>
    /// Late-bound reflection call; every exception is caught and null is returned, so a failed call
    /// looks the same as a null result.
    /// </summary>
    private static object Invoke(object oComObj, string strMember, BindingFlags nFlags, params object[] arrArgs)
    {
      object oResult = null;
      string strError;
      try
      {
        oResult = oComObj.GetType().InvokeMember(strMember, nFlags, null, oComObj, arrArgs);
      }
      catch (TargetInvocationException ex)
      {
        strError = ex.Message;
      }
      catch (System.Exception ex)
      {
        strError = ex.Message;
      }
      return oResult;
    }

    private static object Do(object oComObj, string strMember, params object[] arrArgs)
    {
      return Invoke(oComObj, strMember, BindingFlags.InvokeMethod, arrArgs);
    }

    private static object Get(object oComObj, string strMember, params object[] arrArgs)
    {
      return Invoke(oComObj, strMember, BindingFlags.GetProperty, arrArgs);
    }

    private static object Set(object oComObj, string strMember, params object[] arrArgs)
    {
      return Invoke(oComObj, strMember, BindingFlags.SetProperty, arrArgs);
    }

    /// <summary>
    /// Looks up a named member of a collection through its Item property, for example the "read"
    /// function in Functions.
    /// </summary>
    private static object Item(object oComObj, string strName)
    {
      return Get(oComObj, "Item", strName);
    }

    private static object Call(object oComObj, object uValue)
    {
      return Do(oComObj, "Funcall", uValue);
    }

    public static void VLispClose()
    {
      Close();
    }

    /// <summary>
    /// Evaluation path: read parses the defun text into a form, eval runs it so read-eval exists in
    /// the active document, and read-eval is then called with the expression text. For example, "(+
    /// 1 2)" is read into a list and evaluated to 3. The method returns null when no COM object is
    /// available or a call fails.
    /// </summary>
    public static object VLispExecute(string strExpression)
    {
      object varResult = null;
      Init();
      if (_VLisp != null)
      {
        object oDocument = Get(_VLisp, "ActiveDocument");
        object oFunctions = Get(oDocument, "Functions");
        object oRead = Item(oFunctions, "read");
        object oEval = Item(oFunctions, "eval");
        object oDefun = Call(oRead, "(defun read-eval (arg)(eval (read arg)))");
        object oDefined = Call(oEval, oDefun);
        // Looked up only after eval has defined it; done any earlier, the lookup finds nothing.
        object oReadEval = Item(oFunctions, "read-eval");
        varResult = Call(oReadEval, strExpression);
        // Intermediate objects are released, but varResult is not, so the caller owns it.
        Close(oDefined);
        Close(oDefun);
        Close(oReadEval);
        Close(oEval);
        Close(oRead);
        Close(oFunctions);
        Close(oDocument);
      }
      return varResult;
    }

    /// <summary>
    /// The buffer is disposed at once, so only the existence check survives.
    /// </summary>
    public static bool IsSym(string strName)
    {
      using (ResultBuffer resultBuffer = GetSym(strName))
        return resultBuffer != null;
    }

    public static ResultBuffer GetSym(string strName)
    {
      IntPtr result;
      // Only status 5100 with a non-zero pointer counts as found. The wrapper is created with
      // autoDelete set, so the caller must dispose the returned buffer.
      return acedGetSym(strName, out result) != 5100 || !(result != IntPtr.Zero) ? null : (ResultBuffer) DisposableWrapper.Create(typeof (ResultBuffer), result, true);
    }

    public static int SetSym(string strName, ResultBuffer rb)
    {
      // The buffer must stay alive for the call because only its unmanaged pointer is passed.
      return acedPutSym(strName, rb.UnmanagedObject);
    }

    public static int PostCmd(string strCmd)
    {
      return OS.Is64Bit ? acedPostCommandx64(strCmd) : acedPostCommandx86(strCmd);
    }

    public static int SendExpr(string strExpr)
    {
      return ads_queueexpr(strExpr);
    }

    /// <summary>
    /// Builds a one-item text buffer holding the command name, optionally enables dialogs before
    /// acedCmd, and disposes the buffer once the call returns.
    /// </summary>
    public static void StartCmd(string strCmd, bool doInitDlg = false)
    {
      ResultBuffer resultBuffer = new ResultBuffer();
      resultBuffer.Add(new TypedValue((int)LispDataType.Text, strCmd));
      IntPtr unmanagedObject = resultBuffer.UnmanagedObject;
      if (doInitDlg)
        acedInitDialog(true);
      acedCmd(unmanagedObject);
      resultBuffer.Dispose();
    }

    public static bool IsRegenCmd(string strCmd)
    {
      // Exact, case-sensitive match: "REGEN", "REGENALL" and "REDRAW" give true, while "regen"
      // gives false.
      if (!(strCmd == "REGEN") && !(strCmd == "REGENALL"))
        return strCmd == "REDRAW";
      return true;
    }

    public static bool IsZoomCmd(string strCmd)
    {
      // True only for ZOOM, PAN, REGEN, REGENALL, REDRAW, ORBIT, SCROLL, INTELLIPAN, INTELLIZOOM
      // and VPORTS, matched case-sensitively.
      if (!(strCmd == "ZOOM") && !(strCmd == "PAN") && (!(strCmd == "REGEN") && !(strCmd == "REGENALL")) && (!(strCmd == "REDRAW") && !(strCmd == "ORBIT") && (!(strCmd == "SCROLL") && !(strCmd == "INTELLIPAN"))) && !(strCmd == "INTELLIZOOM"))
        return strCmd == "VPORTS";
      return true;
    }
  }
}
