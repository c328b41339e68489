using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;




namespace LANDETRO.ML.MiddleMan
{
	#region COM TYPE LIB PORT
	
	
		/// <summary>
		/// COM interface declaration; the GUID and the method order must match the native vtable
		/// exactly, or calls reach the wrong method.
		/// </summary>
		[ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown), Guid("D93BEF0B-DDFA-4E82-BE30-EC7553BAB320")]
		public interface IMiddleManRx
		{
			void Init([MarshalAs(UnmanagedType.Interface), In] IPropertyBag pBag);

			/// <summary>
			/// Blocks until a message arrives, and returns null after StopWaitOnQueue.
			/// </summary>
			[return: MarshalAs(UnmanagedType.Interface)]
			IMiddleManRxMessage StartWaitOnQueue();
	
			void StopWaitOnQueue();
			void Uninit();

		}



		[ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown), Guid("9D0E4E88-76A7-4BE6-B0EF-340A7A76D8D3")]
		public interface IMiddleManRxRecovery 
		{
			void Init([MarshalAs(UnmanagedType.Interface), In] IPropertyBag pBag);
			
			/// <summary>
			/// Returns null when the recovery queue has no more items; Reset restarts the walk from
			/// the first item.
			/// </summary>
			[return: MarshalAs(UnmanagedType.Interface)]
			IMiddleManRxMessage GetNext();

			void Reset();
			void Uninit();

		}




		[ComImport, Guid("CA74AC96-2451-450D-9C33-706637F610EC"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
		public interface IMiddleManRxMessage
		{

			void ReceiveTransBegin();
			void ReceiveTransCommit();
			/// <summary>
			/// The callers here always pass 1.
			/// </summary>
			void ReceiveTransAbort([In] int optAbortAction);

		}


		[ComImport, Guid("BC471988-55DC-47F4-8B68-52BD8943BC54"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
		public interface IMiddleManPropertyBagEnum
		{

			void Reset();
			/// <summary>
			/// The end of the enumeration is shown by an empty name.
			/// </summary>
			void Next([MarshalAs(UnmanagedType.BStr)] out string pszPropName, [MarshalAs(UnmanagedType.Struct)] out object pVarPropValue);
		
		}


		


		/// <summary>
		/// The standard OLE IPropertyBag GUID; Read and Write are declared in the real interface's
		/// vtable order.
		/// </summary>
		[ComImport, Guid("55272A00-42CB-11CE-8135-00AA004BB851"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
		public interface IPropertyBag
		{
			void Read([In, MarshalAs(UnmanagedType.LPWStr)] string pszPropName, [In, Out, MarshalAs(UnmanagedType.Struct)] ref object pVar, [In, MarshalAs(UnmanagedType.Interface)] object pErrorLog);
			void Write([In, MarshalAs(UnmanagedType.LPWStr)] string pszPropName, [In, MarshalAs(UnmanagedType.Struct)] ref object pVar);
		}

	#endregion 
}
