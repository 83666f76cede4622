/*
 * Persists the signed licence token to a file and, on read, classifies it by checking in order
 * file presence, readability, signature, machine fingerprint and activation marker, stopping at
 * the first failure. Write records a verified token's activation id in the marker before replacing
 * the file, and Delete clears the marker then the file.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using GallaRio.Core.Storage;

namespace GallaRio.Licensing;

/// <summary>
/// Reads and writes the signed token and supplies the verification key to <see cref="LicenceVerifier"/>.
/// <see cref="Read"/> only reports a verified licence and fails closed to <see cref="LicenceState.Tampered"/>
/// when it does not verify.
/// </summary>
public sealed class LicenceFileStore
{
    private StoragePaths _paths;
    private ECDsa _publicKey;
    private Func<string> _fingerprintProvider;
    private IActivationMarker _activationMarker;

	public LicenceFileStore (StoragePaths paths, ECDsa publicKey, Func<string> fingerprintProvider, IActivationMarker activationMarker)
	{
		_paths = paths;
		_publicKey = publicKey;
		_fingerprintProvider = fingerprintProvider;
		_activationMarker = activationMarker;
	}

	public void Write (string signedToken)
	{
		// A token that does not verify is still saved without touching the marker; Read then
		// reports it as Tampered.
		Licence licence = LicenceVerifier.Verify(signedToken, _publicKey);

		if (licence != null)
			_activationMarker.Write(licence.ActivationId);
		Directory.CreateDirectory(_paths.Root);
		// Writing to a .tmp sibling and moving it over the target replaces the licence file by
		// rename instead of writing it in place.
		string text = _paths.LicenceFile + ".tmp";
		File.WriteAllText(text, signedToken);
		File.Move(text, _paths.LicenceFile, overwrite: true);
	}

	/// <returns>True only when both the marker and the licence file are gone.</returns>
	public bool Delete ()
	{
		// The file is still tried when the marker fails. A missing file counts as gone, so a
		// cleared marker with no file returns true.
		bool result = _activationMarker.Delete();
		try
		{
			if (File.Exists(_paths.LicenceFile))
				File.Delete(_paths.LicenceFile);
			return result;
		}
		catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
		{
			return false;
		}
	}

    public LicenceStatus Read()
    {
        if (!File.Exists(_paths.LicenceFile))
            return new LicenceStatus(LicenceState.None);

        string token;
        try
        {
            token = File.ReadAllText(_paths.LicenceFile);
        }
        catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
        {
            return new LicenceStatus(LicenceState.Unreadable);
        }

        // Signature is checked before the fingerprint, so an unverified file never reaches the
        // machine comparison.
        Licence licence = LicenceVerifier.Verify(token, _publicKey);
        if (licence is null)
            return new LicenceStatus(LicenceState.Tampered);

        string current;
        try
        {
            // Any fingerprint-provider failure other than out-of-memory or stack overflow reads as
            // Unreadable instead of propagating.
            current = _fingerprintProvider();
        }
        catch (Exception ex) when (!(ex is OutOfMemoryException || ex is StackOverflowException))
        {
            return new LicenceStatus(LicenceState.Unreadable);
        }

        if (licence.Fingerprint != current)
            return new LicenceStatus(LicenceState.WrongMachine, licence);

        Guid? recorded;
        try
        {
            recorded = _activationMarker.Read();
        }
        catch (Exception ex) when (!(ex is OutOfMemoryException || ex is StackOverflowException))
        {
            return new LicenceStatus(LicenceState.Unreadable);
        }

        // A null marker never equals the licence's id, so it also yields Deactivated.
        if (recorded != licence.ActivationId)
            return new LicenceStatus(LicenceState.Deactivated, licence);

        return new LicenceStatus(LicenceState.Valid, licence);
    }
}
