// Stand-in for the host framework's CodeProcedureFactory: makes frames for VI procedures.
namespace NationalInstruments.Dfir
{
    public static class CodeProcedureFactory
    {
        /// <summary>A new frame on <paramref name="diagram"/> whose code belongs to <paramref name="procedure"/>.</summary>
        public static Frame CreateFrame(Diagram diagram, CodeProcedure procedure)
        {
            var frame = Frame.Create(diagram);
            frame.CodeProcedure = procedure;
            return frame;
        }
    }
}
