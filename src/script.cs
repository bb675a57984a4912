using Microsoft.CSharp;
using System;
using System.CodeDom.Compiler;
using System.Linq;
using System.Reflection;

namespace Talrafen.Util
{
	public static class script
	{
		/// <summary>
		/// Compiles the script in memory against every assembly loaded from a file in this domain
		/// (dynamic and in-memory ones have none); compile errors are not checked, so they surface as exceptions here.
		/// </summary>
		public static void run(프로그램환경설정.스크립트 스크립트)
		{
			using (var provider = new CSharpCodeProvider())
			{
				var refList = AppDomain.CurrentDomain.GetAssemblies().Where(x => !x.IsDynamic && !string.IsNullOrEmpty(x.Location)).Select(x => x.Location).ToArray();
				var source = 스크립트.코드;

				var param = new CompilerParameters(refList);
				param.GenerateInMemory = true;
				var results = provider.CompileAssemblyFromSource(param, new[] { source });

				Type type = results.CompiledAssembly.GetType(스크립트.클래스명);
				// Falls back to the first compiled type, then to its first public method, when the
				// configured names are not found.
				if (type == null && results.CompiledAssembly.GetTypes().Length > 0)
					type = results.CompiledAssembly.GetTypes()[0];

				var method = type.GetMethod(스크립트.메인메소드);

				if (method == null)
					method = type.GetMethods().FirstOrDefault(m => m.IsPublic);

				// Instance methods need a public parameterless constructor; the method is invoked
				// with no arguments.
				var instance = method.IsStatic ? null : Activator.CreateInstance(type);
				method.Invoke(instance, new object[] { });
			}
		}
	}
}
