/*
 * Exposes a world-builder map maker, taking its hints from a static call on WB400Utils.MyMapMaker.
 */
using com.kbs.empire.worldbuild.common.proc;
using com.kbs.empire.common.game.hints;

public class MapMaker400 : CWorldBuilderFactory
{
    public override CDLLHints getMapHints()
    {
        return WB400Utils.MyMapMaker.getMapHints();
    }

    public override CMapMaker getMapMaker()
    {
        // Each call builds a separate instance rather than reusing one.
        return new WB400Utils.MyMapMaker();
    }
}
