using Renlerix.Lyric.DataObject;
using System;
using System.Runtime.InteropServices;

// The start: creates and releases the native objects that the host's side works on, and the glue
// for the data object's calls that had none.
internal unsafe partial class Module1
{
	/// <summary>
	/// Allocates a native object of the given size holding a GC handle of the managed object at
	/// offset 4 and a reference count of 1 at countOffset.
	/// </summary>
	internal unsafe static void* CreateNative(int size, int countOffset, IDisposable managed)
	{
		byte* self = (byte*)Marshal.AllocHGlobal(size).ToPointer();
		*(int*)(self + 4) = GCHandle.ToIntPtr(GCHandle.Alloc(managed)).ToInt32();
		*(int*)(self + countOffset) = 1;
		return self;
	}

	/// <summary>
	/// Lowers the count; at zero the managed object is disposed and handle and memory are freed.
	/// </summary>
	internal unsafe static void ReleaseNative(void* self, int countOffset)
	{
		if (InterlockedDecrement((int*)((byte*)self + countOffset)) == 0)
		{
			GCHandle gCHandle = (GCHandle)new IntPtr(*(int*)((byte*)self + 4));
			((IDisposable)gCHandle.Target).Dispose();
			gCHandle.Free();
			Marshal.FreeHGlobal(new IntPtr(self));
		}
	}

	internal unsafe static NativeDataObject* DataObjectCreate()
	{
		return (NativeDataObject*)CreateNative(sizeof(NativeDataObject), 36, new LyricDataObject());
	}

	internal unsafe static void DataObjectRelease(NativeDataObject* self)
	{
		ReleaseNative(self, 36);
	}

	internal unsafe static NativeParameterList* ParameterListCreate()
	{
		return (NativeParameterList*)CreateNative(sizeof(NativeParameterList), 8, new LyricParameterList());
	}

	internal unsafe static void ParameterListRelease(NativeParameterList* list)
	{
		ReleaseNative(list, 8);
	}

	internal unsafe static NativeParameter* ParameterCreate(ushort* name, ushort* value)
	{
		LyricParameter parameter = new LyricParameter(new string((char*)name), new string((char*)value));
		return (NativeParameter*)CreateNative(sizeof(NativeParameter), 8, parameter);
	}

	internal unsafe static void ParameterRelease(NativeParameter* parameter)
	{
		ReleaseNative(parameter, 8);
	}

	internal unsafe static int DataObjectExecute(NativeDataObject* self, DataUnion cmds, int interval)
	{
		GCHandle gCHandle = (GCHandle)new IntPtr(*(int*)((byte*)self + 4));
		return (!((LyricDataObject)gCHandle.Target).Execute(cmds, interval)) ? (-2147467259) : 0;
	}

	internal unsafe static int DataObjectGetBindingProperty(NativeDataObject* self, ushort* prop, tagVARIANT* val)
	{
		string name = new string((char*)prop);
		GCHandle gCHandle = (GCHandle)new IntPtr(*(int*)((byte*)self + 4));
		object bindingProperty = ((LyricDataObject)gCHandle.Target).GetBindingProperty(name);
		if (bindingProperty == null)
		{
			return -2147024809;
		}
		Marshal.GetNativeVariantForObject(bindingProperty, new IntPtr(val));
		return 0;
	}

	internal unsafe static int DataObjectSetParameterProvider(NativeDataObject* self, NativeParameterList* app, NativeParameterList* scene)
	{
		if (app == null || scene == null)
		{
			return -2147024809;
		}
		GCHandle gCHandle = (GCHandle)new IntPtr(*(int*)((byte*)self + 4));
		((LyricDataObject)gCHandle.Target).SetParameterProvider(GetParameterList(app), GetParameterList(scene));
		return 0;
	}

	internal unsafe static int DataObjectShowParametersDialog(NativeParameterList* app, NativeParameterList* scene)
	{
		if (app == null || scene == null)
		{
			return -2147024809;
		}
		return (!LyricDataObject.ShowParametersDialog(GetParameterList(app), GetParameterList(scene))) ? (-2147467259) : 0;
	}

	internal unsafe static Renlerix.Enterprise.Infrastructure.Parameters.ParameterList GetParameterList(NativeParameterList* list)
	{
		GCHandle gCHandle = (GCHandle)new IntPtr(*(int*)((byte*)list + 4));
		return ((LyricParameterList)gCHandle.Target).GetParameterList();
	}
}
