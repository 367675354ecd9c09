using NationalInstruments.DataTypes;
using NationalInstruments.NativeTarget;
using NationalInstruments.NativeTarget.Runtime;
using System;
using System.ComponentModel.Composition;
using System.Text;

namespace NationalInstruments.Restricted.NativeTarget
{
   /// <summary>
   /// Serializes the information needed for an ActiveX Ref
   /// </summary>
   [Export(typeof(IRefnumNativeExecutionJSONSerializerHelper))]
   [Export(typeof(ActiveXRefnumNativeExecutionJsonSerializerHelper))]
   [PartCreationPolicy(CreationPolicy.Shared)]
   public class ActiveXRefnumNativeExecutionJsonSerializerHelper : IRefnumNativeExecutionJSONSerializerHelper
   {
      /// <summary>
      /// Checks if the niSerializer is supposed to be handle the NIType
      /// </summary>
      public bool HandlesRefnumType(NIType refnumType)
      {
         return ActiveXNITypeHelper.IsActiveXRefnum(refnumType);
      }

      /// <summary>
      /// Gets the special string for the Ref's NIType information
      /// </summary>
      public RefnumNativeExecutionInformation GetNativeExecutionInformation(NIType refnumType)
      {
         var sb = new StringBuilder();
         // The version field is written as major.minor, so a type library at major version 1 and
         // minor version 0 gives "1.0".
         string majorMinorVersion = $"{ActiveXNITypeHelper.GetTypeLibraryMajorVersion(refnumType)}.{ActiveXNITypeHelper.GetTypeLibraryMinorVersion(refnumType)}";

         // Add an extra layer of quotes around the guid strings since we can't count on all Terminal Adapter code to be using
         // Json Serializer/Deserializer.
         AddEscapeQuotesAroundGuid(sb, ActiveXNITypeHelper.GetTypeLibraryGuid(refnumType));
         // The fields are colon-separated and always appear in this order: library guid, version,
         // coclass guid, interface guid. The result reads
         // \"{library}\":1.0:\"{coclass}\":\"{interface}\".
         sb.Append(":");
         sb.Append(majorMinorVersion);
         sb.Append(":");
         AddEscapeQuotesAroundGuid(sb, ActiveXNITypeHelper.GetCoClassGuid(refnumType));
         sb.Append(":");
         AddEscapeQuotesAroundGuid(sb, ActiveXNITypeHelper.GetInterfaceGuid(refnumType));

         return RefnumNativeExecutionInformation.FormRefnumInfoForRefnumWithAdditionalStringToSerialize(RefnumKind.ActiveX, sb.ToString());
      }

      /// <summary>
      /// Guid's default text has no braces, so braces are added here. The quotes are written
      /// backslash-escaped, as \" rather than a bare quote.
      /// </summary>
      private static void AddEscapeQuotesAroundGuid(StringBuilder builder, Guid guidToWrapWithQuotes)
      {
         builder.Append("\\\"{");
         builder.Append(guidToWrapWithQuotes);
         builder.Append("}\\\"");
      }
   }

   /// <summary>
   /// Generates a NIType for an ActiveX Refnum
   /// </summary>
   [Export(typeof(IRefnumNativeDataTypeToNITypeExecutionHelper))]
   [Export(typeof(ActiveXRefnumNativeDataTypeToNITypeExecutionHelper))]
   [PartCreationPolicy(CreationPolicy.Shared)]
   public class ActiveXRefnumNativeDataTypeToNITypeExecutionHelper : IRefnumNativeDataTypeToNITypeExecutionHelper
   {
      /// <summary>
      /// Generates a NIType for an ActiveX refnum
      /// </summary>
      /// <param name="nativeDataType">NativeDataType holding all the information about the datatype.</param>
      /// <param name="serializer">Serializer used to deserialize any needed information from our terminal information.</param>
      public NIType GetNIType(NativeDataType nativeDataType, IJsonTypeSerialization serializer)
      {
         if (nativeDataType.RefnumFlavor == NativeDataLibrary.RefnumFlavor.ActiveX)
         {
            var creator = new ActiveXRefnumTypeCreator(nativeDataType, serializer);
            return creator.CreateActiveXType();
         }

         // Any refnum flavor other than ActiveX yields NIType.Unset instead of an exception.
         return NIType.Unset;
      }
   }
}
