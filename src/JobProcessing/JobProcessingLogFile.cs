/*
 * Writes a bordered text log for one job run. The constructor keeps the JobView. The header prints
 * the job's identity, requester, priority, log level, options and start time. Terminate records
 * the JobResult and duration before calling the base InternalTerminate. WriteLogFooter reads those
 * two fields, which only hold real values once Terminate has run.
 */
using System;
using System.IO;
using GallaTor.Extensions;
using GallaTor.Text;
using Lordaren.InfraElevage.Process.Entities;

namespace Lordaren.JobProcessing
{
	public sealed class JobProcessingLogFile : BaseLogFile
	{
		private JobView _jobView;
		/// <summary>
		/// Frame width passed to every border helper; the header and footer share it, together with
		/// LeftPadding, so both blocks line up.
		/// </summary>
		private const int Largeur = 120;
		private const int LeftPadding = 2;
		private const char HBorderChar = '=';
		private const char VBorderChar = '|';

		private JobResult _jobResult;
		private TimeSpan _duration;

		public JobProcessingLogFile(IServiceProvider serviceProvider, JobView jobView)
			: base(serviceProvider)
		{
			_jobView = jobView;
		}

		/// <summary>
		/// Assigns both fields before calling InternalTerminate, so any writing it triggers sees
		/// the final result and duration rather than default values.
		/// </summary>
		public void Terminate(JobResult jobResult, TimeSpan duration)
		{
			_jobResult = jobResult;
			_duration = duration;

			InternalTerminate();
		}

		protected override void WriteLogHeader(StreamWriter writer)
		{
			writer.WriteHorizontalBorder(HBorderChar, Largeur);
			writer.WriteNothingWithBorder(VBorderChar, Largeur);
			// Each label is padded with spaces to the same length and ends in ": ", so the values
			// start in one column inside the frame.
			writer.WriteDataWithBorder(VBorderChar, LeftPadding, Largeur, "Identifiant du job    : ", _jobView.Id.JId.ToString());
			writer.WriteDataWithBorder(VBorderChar, LeftPadding, Largeur, "Type de job           : ", _jobView.JobTypeId.JtId.ToString());
			writer.WriteDataWithBorder(VBorderChar, LeftPadding, Largeur, "Titre du job          : ", _jobView.JobTypeName);
			writer.WriteDataWithBorder(VBorderChar, LeftPadding, Largeur, "Demandé le            : ", _jobView.DtCreation.ToString());
			writer.WriteDataWithBorder(VBorderChar, LeftPadding, Largeur, "Par l'utilisateur     : ", _jobView.UserCreationLogin);
			writer.WriteDataWithBorder(VBorderChar, LeftPadding, Largeur, "Niveau de priorité    : ", _jobView.JobTypePriority.ToString());
			writer.WriteDataWithBorder(VBorderChar, LeftPadding, Largeur, "Niveau de log         : ", _jobView.LogLevel.ToString());
			// Options is optional: when it is null, the line is skipped entirely instead of
			// printing an empty value.
			if (_jobView.Options != null)
			{
				writer.WriteDataWithBorder(VBorderChar, LeftPadding, Largeur, "Options               : ", _jobView.Options);
			}

			writer.WriteDataWithBorder(VBorderChar, LeftPadding, Largeur, "Traitement démarré le : ", _jobView.StartTime.ToString());
			writer.WriteNothingWithBorder(VBorderChar, Largeur);
			writer.WriteHorizontalBorder(HBorderChar, Largeur);
			writer.WriteLine();
		}



		protected override void WriteLogFooter(StreamWriter writer)
		{
			writer.WriteLine();
			writer.WriteHorizontalBorder(HBorderChar, Largeur);
			writer.WriteNothingWithBorder(VBorderChar, Largeur);
			// This overload takes a single text with no label, so the job id is part of the
			// message itself.
			writer.WriteDataWithBorder(VBorderChar, LeftPadding, Largeur, $"FIN DE TRAITEMENT DU JOB {_jobView.Id.JId}.");
			writer.WriteNothingWithBorder(VBorderChar, Largeur);
			writer.WriteDataWithBorder(VBorderChar, LeftPadding, Largeur, "Durée du traitement   : ", _duration.ToDurationString());
			writer.WriteDataWithBorder(VBorderChar, LeftPadding, Largeur, "Code résultat         : ", _jobResult.Code.ToString());
			writer.WriteDataWithBorder(VBorderChar, LeftPadding, Largeur, "Message               : ", _jobResult.Message);
			writer.WriteNothingWithBorder(VBorderChar, Largeur);
			writer.WriteHorizontalBorder(HBorderChar, Largeur);
		}
	}
}
