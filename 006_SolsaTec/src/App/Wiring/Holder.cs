/*
 * Builds a Holder that holds one component for each type nested in WrapperFactory, from
 * ComponentType01 through ComponentType104, all created against the same ServiceHost. The
 * constructor is the only code here. It calls the generic CreateComponent helper once per type
 * argument and stores each result in the member with the matching number. The calls run strictly
 * one after another in the order written, so the order of these lines fixes the creation sequence.
 * If the constructor returns normally, every one of the 104 members has been assigned.
 */
namespace App.Wiring
{
	internal partial class Holder
	{
		/// <summary>
		/// Every CreateComponent call below receives this host unchanged. The constructor does no
		/// check of its own on it, so whatever happens with a null host is decided entirely by
		/// CreateComponent. If any call throws, construction stops at that line and no Holder
		/// reaches the caller. For example, a failure while creating ComponentType50 means that
		/// Component51 through Component104 are never assigned.
		/// </summary>
		public Holder(ServiceHost host)
		{
			// Each line pairs a type argument with the member of the same number, so
			// ComponentTypeNN goes into ComponentNN. Nothing here ties the two numbers together. A
			// line that passes ComponentType08 but assigns Component09 would still compile
			// whenever the result type fits that member, so check the pairing by eye when editing.
			this.Component01 = CreateComponent<WrapperFactory.ComponentType01>(host);
			// CreateComponent is called once per line, and each type appears only once in this
			// list. Copying a line to add a component without changing its type argument would
			// create a second instance of that type. It would also leave the intended type
			// uncreated.
			this.Component02 = CreateComponent<WrapperFactory.ComponentType02>(host);
			this.Component03 = CreateComponent<WrapperFactory.ComponentType03>(host);
			this.Component04 = CreateComponent<WrapperFactory.ComponentType04>(host);
			this.Component05 = CreateComponent<WrapperFactory.ComponentType05>(host);
			this.Component06 = CreateComponent<WrapperFactory.ComponentType06>(host);
			this.Component07 = CreateComponent<WrapperFactory.ComponentType07>(host);
			this.Component08 = CreateComponent<WrapperFactory.ComponentType08>(host);
			this.Component09 = CreateComponent<WrapperFactory.ComponentType09>(host);
			this.Component10 = CreateComponent<WrapperFactory.ComponentType10>(host);
			this.Component11 = CreateComponent<WrapperFactory.ComponentType11>(host);
			this.Component12 = CreateComponent<WrapperFactory.ComponentType12>(host);
			this.Component13 = CreateComponent<WrapperFactory.ComponentType13>(host);
			this.Component14 = CreateComponent<WrapperFactory.ComponentType14>(host);
			this.Component15 = CreateComponent<WrapperFactory.ComponentType15>(host);
			this.Component16 = CreateComponent<WrapperFactory.ComponentType16>(host);
			this.Component17 = CreateComponent<WrapperFactory.ComponentType17>(host);
			this.Component18 = CreateComponent<WrapperFactory.ComponentType18>(host);
			this.Component19 = CreateComponent<WrapperFactory.ComponentType19>(host);
			this.Component20 = CreateComponent<WrapperFactory.ComponentType20>(host);
			this.Component21 = CreateComponent<WrapperFactory.ComponentType21>(host);
			this.Component22 = CreateComponent<WrapperFactory.ComponentType22>(host);
			this.Component23 = CreateComponent<WrapperFactory.ComponentType23>(host);
			this.Component24 = CreateComponent<WrapperFactory.ComponentType24>(host);
			this.Component25 = CreateComponent<WrapperFactory.ComponentType25>(host);
			this.Component26 = CreateComponent<WrapperFactory.ComponentType26>(host);
			this.Component27 = CreateComponent<WrapperFactory.ComponentType27>(host);
			this.Component28 = CreateComponent<WrapperFactory.ComponentType28>(host);
			this.Component29 = CreateComponent<WrapperFactory.ComponentType29>(host);
			this.Component30 = CreateComponent<WrapperFactory.ComponentType30>(host);
			this.Component31 = CreateComponent<WrapperFactory.ComponentType31>(host);
			this.Component32 = CreateComponent<WrapperFactory.ComponentType32>(host);
			this.Component33 = CreateComponent<WrapperFactory.ComponentType33>(host);
			this.Component34 = CreateComponent<WrapperFactory.ComponentType34>(host);
			this.Component35 = CreateComponent<WrapperFactory.ComponentType35>(host);
			this.Component36 = CreateComponent<WrapperFactory.ComponentType36>(host);
			this.Component37 = CreateComponent<WrapperFactory.ComponentType37>(host);
			this.Component38 = CreateComponent<WrapperFactory.ComponentType38>(host);
			this.Component39 = CreateComponent<WrapperFactory.ComponentType39>(host);
			this.Component40 = CreateComponent<WrapperFactory.ComponentType40>(host);
			this.Component41 = CreateComponent<WrapperFactory.ComponentType41>(host);
			this.Component42 = CreateComponent<WrapperFactory.ComponentType42>(host);
			this.Component43 = CreateComponent<WrapperFactory.ComponentType43>(host);
			this.Component44 = CreateComponent<WrapperFactory.ComponentType44>(host);
			this.Component45 = CreateComponent<WrapperFactory.ComponentType45>(host);
			this.Component46 = CreateComponent<WrapperFactory.ComponentType46>(host);
			this.Component47 = CreateComponent<WrapperFactory.ComponentType47>(host);
			this.Component48 = CreateComponent<WrapperFactory.ComponentType48>(host);
			this.Component49 = CreateComponent<WrapperFactory.ComponentType49>(host);
			// Each call finishes before the next one begins. Anything CreateComponent does to host
			// while creating ComponentType50 is therefore already done when ComponentType51 is
			// created. Moving lines around changes that sequence, which matters for any component
			// whose creation relies on work done to host by an earlier call.
			this.Component50 = CreateComponent<WrapperFactory.ComponentType50>(host);
			this.Component51 = CreateComponent<WrapperFactory.ComponentType51>(host);
			this.Component52 = CreateComponent<WrapperFactory.ComponentType52>(host);
			this.Component53 = CreateComponent<WrapperFactory.ComponentType53>(host);
			this.Component54 = CreateComponent<WrapperFactory.ComponentType54>(host);
			this.Component55 = CreateComponent<WrapperFactory.ComponentType55>(host);
			this.Component56 = CreateComponent<WrapperFactory.ComponentType56>(host);
			this.Component57 = CreateComponent<WrapperFactory.ComponentType57>(host);
			this.Component58 = CreateComponent<WrapperFactory.ComponentType58>(host);
			this.Component59 = CreateComponent<WrapperFactory.ComponentType59>(host);
			this.Component60 = CreateComponent<WrapperFactory.ComponentType60>(host);
			this.Component61 = CreateComponent<WrapperFactory.ComponentType61>(host);
			this.Component62 = CreateComponent<WrapperFactory.ComponentType62>(host);
			this.Component63 = CreateComponent<WrapperFactory.ComponentType63>(host);
			this.Component64 = CreateComponent<WrapperFactory.ComponentType64>(host);
			this.Component65 = CreateComponent<WrapperFactory.ComponentType65>(host);
			this.Component66 = CreateComponent<WrapperFactory.ComponentType66>(host);
			this.Component67 = CreateComponent<WrapperFactory.ComponentType67>(host);
			this.Component68 = CreateComponent<WrapperFactory.ComponentType68>(host);
			this.Component69 = CreateComponent<WrapperFactory.ComponentType69>(host);
			this.Component70 = CreateComponent<WrapperFactory.ComponentType70>(host);
			this.Component71 = CreateComponent<WrapperFactory.ComponentType71>(host);
			this.Component72 = CreateComponent<WrapperFactory.ComponentType72>(host);
			this.Component73 = CreateComponent<WrapperFactory.ComponentType73>(host);
			this.Component74 = CreateComponent<WrapperFactory.ComponentType74>(host);
			this.Component75 = CreateComponent<WrapperFactory.ComponentType75>(host);
			this.Component76 = CreateComponent<WrapperFactory.ComponentType76>(host);
			this.Component77 = CreateComponent<WrapperFactory.ComponentType77>(host);
			this.Component78 = CreateComponent<WrapperFactory.ComponentType78>(host);
			this.Component79 = CreateComponent<WrapperFactory.ComponentType79>(host);
			this.Component80 = CreateComponent<WrapperFactory.ComponentType80>(host);
			this.Component81 = CreateComponent<WrapperFactory.ComponentType81>(host);
			this.Component82 = CreateComponent<WrapperFactory.ComponentType82>(host);
			this.Component83 = CreateComponent<WrapperFactory.ComponentType83>(host);
			this.Component84 = CreateComponent<WrapperFactory.ComponentType84>(host);
			this.Component85 = CreateComponent<WrapperFactory.ComponentType85>(host);
			this.Component86 = CreateComponent<WrapperFactory.ComponentType86>(host);
			this.Component87 = CreateComponent<WrapperFactory.ComponentType87>(host);
			this.Component88 = CreateComponent<WrapperFactory.ComponentType88>(host);
			this.Component89 = CreateComponent<WrapperFactory.ComponentType89>(host);
			this.Component90 = CreateComponent<WrapperFactory.ComponentType90>(host);
			this.Component91 = CreateComponent<WrapperFactory.ComponentType91>(host);
			this.Component92 = CreateComponent<WrapperFactory.ComponentType92>(host);
			this.Component93 = CreateComponent<WrapperFactory.ComponentType93>(host);
			this.Component94 = CreateComponent<WrapperFactory.ComponentType94>(host);
			this.Component95 = CreateComponent<WrapperFactory.ComponentType95>(host);
			this.Component96 = CreateComponent<WrapperFactory.ComponentType96>(host);
			this.Component97 = CreateComponent<WrapperFactory.ComponentType97>(host);
			this.Component98 = CreateComponent<WrapperFactory.ComponentType98>(host);
			this.Component99 = CreateComponent<WrapperFactory.ComponentType99>(host);
			// From here the numbers have three digits with no zero padding, so Component100
			// follows Component99. At the start, Component01 to Component09 are padded to two
			// digits. Keep this scheme when adding members so that names and type arguments
			// continue to match.
			this.Component100 = CreateComponent<WrapperFactory.ComponentType100>(host);
			this.Component101 = CreateComponent<WrapperFactory.ComponentType101>(host);
			this.Component102 = CreateComponent<WrapperFactory.ComponentType102>(host);
			this.Component103 = CreateComponent<WrapperFactory.ComponentType103>(host);
			// This is the last assignment. Once it completes, the constructor returns with every
			// member from Component01 to Component104 set. A newly declared ComponentNN needs its
			// own CreateComponent line here, or this constructor leaves it untouched.
			this.Component104 = CreateComponent<WrapperFactory.ComponentType104>(host);
		}
	}
}
