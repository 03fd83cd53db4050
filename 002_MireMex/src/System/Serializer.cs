/*
 * Reads and writes objects of type T as XML through XmlSerializer. Saving always encrypts: Save
 * creates the file and hands the stream to SaveFromStream, which wraps it in a Rijndael
 * CryptoStream keyed by the platform account's unique ID. Loading decrypts only when asked, and
 * LoadFromStream picks DecryptData or UnDecryptData from the flag. A file written by Save reads
 * back only with decryptFlg true under the same account ID.
 */
using System;

namespace System {
public static class Serializer
{
	/// <summary>
	/// ファイル書き込みメソッド
	/// </summary>
	/// <typeparam name="T">ファイルのデータクラス</typeparam>
	/// <param name="fileName">書き込み先のファイルパス</param>
	/// <param name="data">書き込み先のクラスデータ</param>
	/// <param name="isNamespaceEmpty">XML用の名前空間を出力するかどうかのフラグ</param>
	public static void Save<T>(string fileName, object data, bool isNamespaceEmpty = true)
	{
		try {
			// FileMode.Create truncates an existing file before the new contents are written.
			using (System.IO.FileStream stream = System.IO.File.Open(fileName, System.IO.FileMode.Create)) {
				SaveFromStream<T>(fileName, stream, data, isNamespaceEmpty);
			}
		} catch(Exception e) {
			throw new Exception(e.Message);
		}
	}

	/// <summary>
	/// ファイル書き込みメソッド
	/// </summary>
	/// <typeparam name="T">ファイルのデータクラス</typeparam>
	/// <param name="fileName">書き込み先のファイルパス</param>
	/// <param name="stream">書き込み先のストリーム</param>
	/// <param name="data">書き込み先のオブジェクト</param>
	public static void SaveFromStream<T>(string fileName, System.IO.Stream stream, object data, bool isNamespaceEmpty = true)
	{
		System.Xml.Serialization.XmlSerializer serializer = new System.Xml.Serialization.XmlSerializer(typeof(T));

		// Googleで調べると、AccountInformation.GetUniqueID関数を使用している場合が多い。
		// しかし、この関数はSCEのツール環境では使用できないらしい。
		using (var algorithm = new System.Security.Cryptography.RijndaelManaged()) {
			// The key comes from the account's unique ID and must match the one DecryptData uses,
			// or the file cannot be read back.
			var encryptor = algorithm.CreateEncryptor(Sce.PlayStation.Core.Services.AccountInformation.UniqueID, new byte[16]);

			// ファイル出力と暗号化処理
			using(System.Security.Cryptography.CryptoStream cstream = new System.Security.Cryptography.CryptoStream(stream, encryptor, System.Security.Cryptography.CryptoStreamMode.Write)) {
				System.Xml.Serialization.XmlSerializerNamespaces ns = new System.Xml.Serialization.XmlSerializerNamespaces();
				if(isNamespaceEmpty) {
					// Mapping an empty prefix to an empty namespace stops XmlSerializer from
					// writing its default xsi and xsd declarations on the root element.
					ns.Add("", "");
				}
				serializer.Serialize(cstream, data, ns);
			}
		}
	}


	/// <summary>
	/// ファイル読み込みメソッド
	/// </summary>
	/// <typeparam name="T">返却するクラス型</typeparam>
	/// <param name="fileName">読み込むファイルパス</param>
	/// <returns>読み込んだファイル内容でデシリアライズした型T</returns>
	public static T Load<T>(string fileName, bool decryptFlg = false) where T : class
	{
		// decryptFlg defaults to false, which reads plain XML; files produced by Save need true.
		using (System.IO.FileStream stream = System.IO.File.OpenRead(fileName)) {
			return LoadFromStream<T>(fileName, stream, decryptFlg);
		}
	}

	/// <summary>
	/// ファイル読み込みメソッド
	/// </summary>
	/// <typeparam name="T">返却するクラス型</typeparam>
	/// <param name="fileName">読み込むファイルパス</param>
	/// <returns>読み込んだストリームでデシリアライズした型T</returns>
	public static T LoadFromStream<T>(string fileName, System.IO.Stream stream, bool decryptFlg) where T : class
	{
		if (decryptFlg == true) {
			return DecryptData<T>(fileName, stream);
		} else {
			return UnDecryptData<T>(stream);
		}
	}


	public static T DecryptData<T>(string fileName, System.IO.Stream stream) where T : class
	{
		System.Xml.Serialization.XmlSerializer serializer = new System.Xml.Serialization.XmlSerializer(typeof(T));

		using (var algorithm = new System.Security.Cryptography.RijndaelManaged()) {
			// 汎用関数が使用禁止のためUniqueIDを直接指定
			var decryptor = algorithm.CreateDecryptor(Sce.PlayStation.Core.Services.AccountInformation.UniqueID, new byte[16]);
			using (System.Security.Cryptography.CryptoStream cstream = new System.Security.Cryptography.CryptoStream(stream, decryptor, System.Security.Cryptography.CryptoStreamMode.Read)) {
				// Deserialization reads through the decryptor, so the stream must hold data
				// written by SaveFromStream with the same key.
				return serializer.Deserialize(cstream) as T;
			}
		}
	}

	public static T UnDecryptData<T>(System.IO.Stream stream) where T : class
	{
		System.Xml.Serialization.XmlSerializer serializer = new System.Xml.Serialization.XmlSerializer(typeof(T));

		// Reads the stream as plain XML, with no decryption step.
		return serializer.Deserialize(stream) as T;
	}

}
}
