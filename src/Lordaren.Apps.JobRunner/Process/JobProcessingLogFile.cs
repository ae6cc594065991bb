using System;
using System.Globalization;
using Lordaren.InfraElevage.Process;
using Lordaren.InfraElevage.Process.DataModels;
using GallaTor.Extensions;
using GallaTor.Text;

namespace Lordaren.InfraElevage.JobProcessing;

/// <summary>
/// Classe pour enregistrer les logs de traitement d'un job.
/// </summary>
public sealed class JobProcessingLogFile : BaseLogFile
{
	/// <summary>
	/// Every label below is 24 characters, colon included, so values line up in the 120-character
	/// frame.
	/// </summary>
	private const int LARGEUR = 120; // Nombre de caractères pour la largeur du cadre
	private const int LEFT_PADDING = 2; // Nombre d'espaces de padding à gauche
	private const char H_BORDER_CHAR = '='; // Caractère pour la bordure supérieure et inférieure
	private const char V_BORDER_CHAR = '|'; // Caractère pour les côtés

	/// <summary>
	/// The header reads this view as it was when passed in. A view without StartTime prints
	/// "Traitement non démarré".
	/// </summary>
	private JobView _jobView;

	/// <summary>
	/// Constructeur de <see cref="JobProcessingLogFile"/>
	/// </summary>
	/// <param name="serviceProvider">Pour accéder au service <see cref="IJobArchiveAccess"/></param>
	/// <param name="jobView">Vu du job auquel est rattaché le FileLog.</param>
	public JobProcessingLogFile(IServiceProvider serviceProvider, JobView jobView) : base(serviceProvider)
	{
		_jobView = jobView;
	}

	/// <summary>
	/// Méthode de fin de log
	/// </summary>
	/// <param name="jobResult">Résultat du job à intégrer dans le bloc de fin du log</param>
	/// <param name="duration">Temps d'exécution du traitement du job</param>
	public void Terminate(JobResult jobResult, TimeSpan duration)
	{
		// The base class carries footer data as object. WriteLogFooter casts it back to exactly
		// Tuple<JobResult, TimeSpan>, so both sides must change together.
		Tuple<JobResult, TimeSpan> tuple = new(jobResult, duration);
		InternalTerminate(tuple);
	}


	/// <inheritdoc />
	protected override void WriteLogHeader(StreamWriter writer)
	{
		writer.WriteHorizontalBorder(H_BORDER_CHAR, LARGEUR);
		writer.WriteNothingWithBorder(V_BORDER_CHAR, LARGEUR);
		writer.WriteDataWithBorder(V_BORDER_CHAR, LEFT_PADDING, LARGEUR, "Identifiant du job    : ", _jobView.Id.JId.ToString());
		writer.WriteDataWithBorder(V_BORDER_CHAR, LEFT_PADDING, LARGEUR, "Type de job           : ", _jobView.JobTypeId.JtId.ToString(CultureInfo.InvariantCulture));
		writer.WriteDataWithBorder(V_BORDER_CHAR, LEFT_PADDING, LARGEUR, "Titre du job          : ", _jobView.JobTypeName);
		// Dates use the machine's current culture, while numeric ids use the invariant culture.
		writer.WriteDataWithBorder(V_BORDER_CHAR, LEFT_PADDING, LARGEUR, "Demandé le            : ", _jobView.DtCreation.ToString(CultureInfo.CurrentCulture));
		writer.WriteDataWithBorder(V_BORDER_CHAR, LEFT_PADDING, LARGEUR, "Par l'utilisateur     : ", _jobView.UserCreationLogin);
		writer.WriteDataWithBorder(V_BORDER_CHAR, LEFT_PADDING, LARGEUR, "Niveau de priorité    : ", _jobView.JobTypePriority.ToString(CultureInfo.InvariantCulture));
		writer.WriteDataWithBorder(V_BORDER_CHAR, LEFT_PADDING, LARGEUR, "Niveau de log         : ", _jobView.LogLevel.ToString());

		// Only a null Options value skips the line; an empty string still prints a labelled empty
		// line.
		if (_jobView.Options != null)
		{
			writer.WriteDataWithBorder(V_BORDER_CHAR, LEFT_PADDING, LARGEUR, "Options               : ", _jobView.Options);
		}

		if (_jobView.StartTime.HasValue == false)
		{
			writer.WriteDataWithBorder(V_BORDER_CHAR, LEFT_PADDING, LARGEUR, "Traitement non démarré");

		}
		else
		{
			writer.WriteDataWithBorder(V_BORDER_CHAR, LEFT_PADDING, LARGEUR, "Traitement démarré le : ", _jobView.StartTime.Value.ToString(CultureInfo.CurrentCulture));
		}

		writer.WriteNothingWithBorder(V_BORDER_CHAR, LARGEUR);
		writer.WriteHorizontalBorder(H_BORDER_CHAR, LARGEUR);
		writer.WriteLine();
	}

	/// <inheritdoc />
	protected override void WriteLogFooter(StreamWriter writer, object additionnalData)
	{
		// A null argument throws here, and any type other than Tuple<JobResult, TimeSpan> throws
		// on the cast below.
		ArgumentNullException.ThrowIfNull(additionnalData);

		Tuple<JobResult, TimeSpan> data = (Tuple<JobResult, TimeSpan>)additionnalData;

		// The blank line separates the job output from the footer, matching the blank line after
		// the header.
		writer.WriteLine();

		writer.WriteHorizontalBorder(H_BORDER_CHAR, LARGEUR);
		writer.WriteNothingWithBorder(V_BORDER_CHAR, LARGEUR);
		writer.WriteDataWithBorder(V_BORDER_CHAR, LEFT_PADDING, LARGEUR, $"FIN DE TRAITEMENT DU JOB {_jobView.Id.JId}.");
		writer.WriteNothingWithBorder(V_BORDER_CHAR, LARGEUR);
		writer.WriteDataWithBorder(V_BORDER_CHAR, LEFT_PADDING, LARGEUR, "Durée du traitement   : ", data.Item2.ToDurationString());
		writer.WriteDataWithBorder(V_BORDER_CHAR, LEFT_PADDING, LARGEUR, "Code résultat         : ", data.Item1.Code.ToString());
		writer.WriteDataWithBorder(V_BORDER_CHAR, LEFT_PADDING, LARGEUR, "Message               : ", data.Item1.Message);
		writer.WriteNothingWithBorder(V_BORDER_CHAR, LARGEUR);
		writer.WriteHorizontalBorder(H_BORDER_CHAR, LARGEUR);
	}
}
