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

    [SuppressUnmanagedCodeSecurity]
    [DllImport("acad.exe", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode, EntryPoint = "?acedInitDialog@@YAHH@Z")]
    private static extern bool acedInitDialog(bool useDialog);

    [SuppressUnmanagedCodeSecurity]
    [DllImport("acad.exe", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode, EntryPoint = "ads_queueexpr")]
    private static extern int ads_queueexpr(string strExpr);

    [DllImport("acad.exe", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode, EntryPoint = "?acedPostCommand@@YAHPB_W@Z")]
    [SuppressUnmanagedCodeSecurity]
    private static extern int acedPostCommandx86(string strExpr);

    [SuppressUnmanagedCodeSecurity]
    [DllImport("acad.exe", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode, EntryPoint = "?acedPostCommand@@YAHPEB_W@Z")]
    private static extern int acedPostCommandx64(string strExpr);

    private static void Init()
    {
      if (braraVia.AutoCAD.Lisp._VLisp != null)
        return;
      Type typeFromProgId = Type.GetTypeFromProgID("VL.Application.16");
      try
      {
        braraVia.AutoCAD.Lisp._VLisp = Marshal.GetActiveObject("VL.Application.16");
      }
      catch
      {
      }
      if (braraVia.AutoCAD.Lisp._VLisp != null)
        return;
      try
      {
        braraVia.AutoCAD.Lisp._VLisp = Activator.CreateInstance(typeFromProgId, false);
      }
      catch
      {
      }
    }

    private static void Close()
    {
      braraVia.AutoCAD.Lisp.Close(braraVia.AutoCAD.Lisp._VLisp);
      braraVia.AutoCAD.Lisp._VLisp = null;
    }

    private static void Close(object oComObj)
    {
      if (oComObj == null || !Marshal.IsComObject(oComObj))
        return;
      Marshal.ReleaseComObject(oComObj);
      oComObj = (object) null;
    }

    private static object Invoke(object oComObj, string strMember, BindingFlags nFlags, params object[] arrArgs)
    {
      object obj = (object) null;
      string str;
      try
      {
        obj = oComObj.GetType().InvokeMember(strMember, nFlags, (Binder) null, oComObj, arrArgs);
      }
      catch (TargetInvocationException ex)
      {
        str = ex.Message;
      }
      catch (System.Exception ex)
      {
        str = ex.Message;
      }
      return obj;
    }

    private static object Do(object oComObj, string strMember, params object[] arrArgs)
    {
      return braraVia.AutoCAD.Lisp.Invoke(oComObj, strMember, BindingFlags.InvokeMethod, arrArgs);
    }

    private static object Get(object oComObj, string strMember, params object[] arrArgs)
    {
      return braraVia.AutoCAD.Lisp.Invoke(oComObj, strMember, BindingFlags.GetProperty, arrArgs);
    }

    private static object Set(object oComObj, string strMember, params object[] arrArgs)
    {
      return braraVia.AutoCAD.Lisp.Invoke(oComObj, strMember, BindingFlags.SetProperty, arrArgs);
    }

    private static object Item(object oComObj, string strName)
    {
      return braraVia.AutoCAD.Lisp.Get(oComObj, "Item", (object) strName);
    }

    private static object Call(object oComObj, object uValue)
    {
      return braraVia.AutoCAD.Lisp.Do(oComObj, "Funcall", uValue);
    }

    public static void VLispClose()
    {
      braraVia.AutoCAD.Lisp.Close();
    }

    public static object VLispExecute(string strExpression)
    {
      object varResult = (object) null;
      braraVia.AutoCAD.Lisp.Init();
      if (braraVia.AutoCAD.Lisp._VLisp != null)
      {
        object obj1 = braraVia.AutoCAD.Lisp.Get(braraVia.AutoCAD.Lisp._VLisp, "ActiveDocument");
        object obj2 = braraVia.AutoCAD.Lisp.Get(obj1, "Functions");
        object obj3 = braraVia.AutoCAD.Lisp.Item(obj2, "read");
        object obj4 = braraVia.AutoCAD.Lisp.Item(obj2, "eval");
        object obj5 = braraVia.AutoCAD.Lisp.Call(obj3, (object) "(defun read-eval (arg)(eval (read arg)))");
        object obj6 = braraVia.AutoCAD.Lisp.Call(obj4, obj5);
        object obj7 = braraVia.AutoCAD.Lisp.Item(obj2, "read-eval");
        varResult = braraVia.AutoCAD.Lisp.Call(obj7, (object) strExpression);
        braraVia.AutoCAD.Lisp.Close(obj6);
        braraVia.AutoCAD.Lisp.Close(obj5);
        braraVia.AutoCAD.Lisp.Close(obj7);
        braraVia.AutoCAD.Lisp.Close(obj4);
        braraVia.AutoCAD.Lisp.Close(obj3);
        braraVia.AutoCAD.Lisp.Close(obj2);
        braraVia.AutoCAD.Lisp.Close(obj1);
      }
      return varResult;
    }

    public static bool IsSym(string strName)
    {
      using (ResultBuffer resultBuffer = braraVia.AutoCAD.Lisp.GetSym(strName))
        return resultBuffer != (ResultBuffer) null;
    }

    public static ResultBuffer GetSym(string strName)
    {
      IntPtr result;
      return braraVia.AutoCAD.Lisp.acedGetSym(strName, out result) != 5100 || !(result != IntPtr.Zero) ? (ResultBuffer) null : (ResultBuffer) DisposableWrapper.Create(typeof (ResultBuffer), result, true);
    }

    public static int SetSym(string strName, ResultBuffer rb)
    {
      return braraVia.AutoCAD.Lisp.acedPutSym(strName, rb.UnmanagedObject);
    }

    public static int PostCmd(string strCmd)
    {
      return OS.Is64Bit ? braraVia.AutoCAD.Lisp.acedPostCommandx64(strCmd) : braraVia.AutoCAD.Lisp.acedPostCommandx86(strCmd);
    }

    public static int SendExpr(string strExpr)
    {
      return braraVia.AutoCAD.Lisp.ads_queueexpr(strExpr);
    }

    public static void StartCmd(string strCmd, bool doInitDlg = false)
    {
      ResultBuffer resultBuffer = new ResultBuffer();
      resultBuffer.Add(new TypedValue(5005, (object) strCmd));
      IntPtr unmanagedObject = resultBuffer.UnmanagedObject;
      if (doInitDlg)
        braraVia.AutoCAD.Lisp.acedInitDialog(true);
      braraVia.AutoCAD.Lisp.acedCmd(unmanagedObject);
      resultBuffer.Dispose();
    }

    public static bool IsRegenCmd(string strCmd)
    {
      if (!(strCmd == "REGEN") && !(strCmd == "REGENALL"))
        return strCmd == "REDRAW";
      return true;
    }

    public static bool IsZoomCmd(string strCmd)
    {
      if (!(strCmd == "ZOOM") && !(strCmd == "PAN") && (!(strCmd == "REGEN") && !(strCmd == "REGENALL")) && (!(strCmd == "REDRAW") && !(strCmd == "ORBIT") && (!(strCmd == "SCROLL") && !(strCmd == "INTELLIPAN"))) && !(strCmd == "INTELLIZOOM"))
        return strCmd == "VPORTS";
      return true;
    }
  }
}
